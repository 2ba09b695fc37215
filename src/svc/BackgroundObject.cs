/*
 * Holds static slots for the current desktop, user, configuration, checked applications and
 * domain, plus a flag. The login flow fills user from the server reply, and getUsefullInstance
 * returns a new object that carries no per-instance state.
 */
using System.Collections.Generic;

namespace epass.svc
{
    public class BackgroundObject
    {
        public static BackgroundObject getUsefullInstance() {
            return new BackgroundObject();
        }

        public static epass.Models.Desktop desktop { get; set; }

        public static epass.Models.User user { get; set; }

        public static epass.Models.Configuration configuration { get; set; }
        public static List<epass.Models.Application> checkedApplications {get; set; }
        public static Domain domain { get; set; }
        
        public static bool enableNoMoreZulu { get; set; }
    }
}
