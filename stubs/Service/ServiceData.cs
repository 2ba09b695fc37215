// Stand-in for the ePass web service: its data (data.json beside it), kept in memory while it runs.
using System.Collections.Generic;

namespace epass.Service
{
    public class ServiceData
    {
        /// <summary>The version the app must match; null when mobile access is not configured.</summary>
        public string Version { get; set; }
        public List<string> Tools { get; set; } = new List<string>();
        public List<string> Questions { get; set; } = new List<string>();
        public List<ServiceUser> Users { get; set; } = new List<ServiceUser>();
    }

    public class ServiceUser
    {
        public string Login { get; set; }
        public string Name { get; set; }
        public List<string> Tools { get; set; } = new List<string>();
        public string Password { get; set; }
        public string Email { get; set; }
        public List<ServiceAnswer> Questions { get; set; } = new List<ServiceAnswer>();
        public bool Locked { get; set; }
        public bool Disabled { get; set; }
        public bool Expired { get; set; }
        public bool Temporary { get; set; }
    }

    public class ServiceAnswer
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
