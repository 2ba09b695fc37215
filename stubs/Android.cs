// Stand-in for the Xamarin.Android and Java binding namespaces that the pages name
// (Xamarin.Android cannot be built here): those namespaces and the members called, nothing more.

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>There are no Android resource ids here, so nothing is updated.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public static class Process
    {
        /// <summary>Ends the process with that id.</summary>
        public static void KillProcess(int pid)
        {
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }

        /// <summary>This process's id.</summary>
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }
    }
}

namespace Android.Security { }
namespace Java.Net { }
namespace Java.Security.Cert { }
namespace Java.IO { }
namespace Javax.Net.Ssl { }
