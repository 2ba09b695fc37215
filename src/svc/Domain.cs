/*
 * Declares an empty class in epass.svc, with no members.
 */
namespace epass.svc
{
    public class Domain
    {
    }
}
