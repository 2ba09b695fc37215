/*
 * Declares an empty model class in epass.Models, with no members.
 */
namespace epass.Models
{
    public class Application
    {
    }
}
