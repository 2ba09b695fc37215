/*
 * Resets the app's process-wide state before each test: the constructor points HOME at a new temp
 * folder, puts every non-public static field of Global back to the value captured when the class
 * was first loaded, clears the signed-in user and initialises the console platform. Tests then
 * Start a ConsoleHost, drive it with text commands through Do, and check the top page, the last
 * alert or the page's description.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Linq;
using epass.Host;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace epass.Tests
{
    /// <summary>
    /// Starts each test as a fresh start of the app: HOME at a new temp folder and the static state
    /// back at its first values.
    /// </summary>
    public abstract class AppTest
    {
        /// <summary>Global's fields as the process first had them.</summary>
        static readonly Dictionary<FieldInfo, object> firstValues = typeof(Global).GetFields(BindingFlags.Static | BindingFlags.NonPublic).ToDictionary(field => field, field => Copy(field.GetValue(null)));
        protected readonly string home = Directory.CreateTempSubdirectory("epass-").FullName;
        protected ConsoleHost host;

        protected AppTest()
        {
            // Set before the host starts, so each test's app sees only its own folder under HOME.
            Environment.SetEnvironmentVariable("HOME", home);
            foreach (KeyValuePair<FieldInfo, object> first in firstValues)
            {
                first.Key.SetValue(null, Copy(first.Value));
            }
            svc.BackgroundObject.user = null;
            ConsolePlatform.Init();
        }

        /// <summary>
        /// Only List&lt;string&gt; values are cloned, so a test that adds to such a list leaves the
        /// captured first value as it was; other values are reused as they are.
        /// </summary>
        static object Copy(object value) => value is List<string> list ? new List<string>(list) : value;

        protected void Start(int width = 360, int height = 640)
        {
            host = new ConsoleHost(width, height, TextWriter.Null);
        }

        protected void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                host.Execute(command);
            }
        }

        protected Page Top => host.Top;

        protected AlertArguments LastAlert => host.Alerts.LastOrDefault();

        protected void AssertAlert(string title)
        {
            Assert.Equal(title, LastAlert?.Title);
        }

        protected void AssertText(string text)
        {
            Assert.Contains(text, ConsoleHost.Describe(Top));
        }
    }
}
