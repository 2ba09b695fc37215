// Stand-in for the Android head and its Xamarin.Forms renderer: shows the app's pages as text,
// answers its alerts and takes taps and typing from commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace epass.Host
{
    public class ConsoleHost
    {
        static ConsoleHost current;
        static readonly object alertSubscriber = new object();
        static readonly HttpWatch httpWatch = new HttpWatch();
        readonly MainLoop mainLoop = new MainLoop();
        readonly TextWriter output;
        readonly List<object> toPrint = new List<object>();
        AlertArguments pendingAlert;

        /// <summary>Every alert raised, oldest first.</summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public App App { get; private set; }

        /// <summary>Sets the screen size and creates the app as the Android head would.</summary>
        public ConsoleHost(int width, int height, TextWriter output)
        {
            this.output = output;
            // The Android head's personal folder is the app's own; here it is $HOME, where
            // .NET would otherwise take $HOME/Documents.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetEnvironmentVariable("HOME"));
            if (current == null)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) => current.OnAlert(alert));
            }
            current = this;
            App.screenWidth = width;
            App.screenHeight = height;
            mainLoop.Run(() =>
            {
                App = new App();
                App.ModalPushed += (sender, e) => Show(e.Modal);
                if (App.MainPage is NavigationPage root)
                {
                    root.Pushed += (sender, e) => Show(e.Page);
                }
                Show(App.MainPage);
            });
            Print();
        }

        /// <summary>The page on top: the last modal page, or the root, inside its navigation.</summary>
        public Page Top
        {
            get
            {
                Page page = App.MainPage;
                if (page.Navigation.ModalStack.Count > 0)
                {
                    page = page.Navigation.ModalStack.Last();
                }
                while (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                return page;
            }
        }

        void Show(Page page)
        {
            // The page is marked as rendered, but no native view is built, unlike under the
            // Android renderer.
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                navigation.CurrentPage.IsPlatformEnabled = true;
            }
            toPrint.Add(page);
            page.SendAppearing();
        }

        void OnAlert(AlertArguments alert)
        {
            Alerts.Add(alert);
            toPrint.Add(alert);
            // An alert with no accept button is answered false at once and never waits for "ok" or
            // "cancel", whereas Android keeps it on screen until the user dismisses it.
            if (alert.Accept == null)
            {
                alert.SetResult(false);
            }
            else
            {
                pendingAlert = alert;
            }
        }

        /// <summary>Runs one command, waits until the app is quiet and prints what it showed.</summary>
        public void Execute(string line)
        {
            mainLoop.Run(() => Command(line));
            Print();
        }

        void Command(string line)
        {
            string name = line.Split(' ')[0];
            string text = line.Length > name.Length ? line.Substring(name.Length + 1) : null;
            if (name.Length == 0)
            {
                output.WriteLine(Describe(Top));
            }
            else if (name == "back")
            {
                Top.SendBackButtonPressed();
            }
            else if (name == "ok" || name == "cancel")
            {
                AlertArguments alert = pendingAlert;
                pendingAlert = null;
                if (alert == null)
                {
                    output.WriteLine("no alert is waiting for an answer");
                }
                else
                {
                    alert.SetResult(name == "ok");
                }
            }
            else
            {
                Element element = Find(Top, name);
                if (element is Entry entry && text != null)
                {
                    entry.Text = text;
                }
                else if (element is Picker picker && text != null && picker.Items.Contains(text))
                {
                    picker.SelectedIndex = picker.Items.IndexOf(text);
                }
                else if (element is Button button && text == null && button.IsEnabled)
                {
                    ((IButtonController)button).SendClicked();
                }
                else if (element is Image image && text == null && Tap(image) != null)
                {
                    Tap(image).SendTapped(image);
                }
                else
                {
                    output.WriteLine("cannot do '" + line + "' on " + Top.GetType().Name);
                }
            }
        }

        /// <summary>Prints the pages shown and the alerts raised since the last time.</summary>
        void Print()
        {
            foreach (object item in toPrint)
            {
                if (item is AlertArguments alert)
                {
                    output.WriteLine("ALERT " + alert.Title + ": " + alert.Message + " [" + string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
                }
                else
                {
                    output.WriteLine(Describe((Page)item));
                }
            }
            toPrint.Clear();
        }

        static TapGestureRecognizer Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        /// <summary>The element of the page with that x:Name, or null.</summary>
        public static Element Find(Page page, string name) => Named(page).FirstOrDefault(pair => pair.Value == name).Key;

        /// <summary>The page's elements that have an x:Name, found through its fields.</summary>
        static Dictionary<Element, string> Named(Page page)
        {
            Dictionary<Element, string> names = new Dictionary<Element, string>();
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                {
                    names[element] = field.Name;
                }
            }
            return names;
        }

        /// <summary>The page as text: its class name, then its visible elements in order.</summary>
        public static string Describe(Page page)
        {
            while (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            StringBuilder text = new StringBuilder("== " + page.GetType().Name + "\n");
            Describe(page, Named(page), text);
            return text.ToString().TrimEnd('\n');
        }

        static void Describe(Element element, Dictionary<Element, string> names, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            names.TryGetValue(element, out string name);
            string disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    text.Append(label.Text + "\n");
                    break;
                case Entry entry:
                    string typed = string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text;
                    text.Append("[" + name + "] " + typed + disabled + "\n");
                    break;
                case Button button:
                    text.Append("[" + name + "] " + button.Text + disabled + "\n");
                    break;
                case Picker picker:
                    text.Append("[" + name + "] " + string.Join(" | ", picker.Items) + " -> " + picker.SelectedItem + disabled + "\n");
                    break;
                case Image image when Tap(image) != null:
                    text.Append("[" + name + "]\n");
                    break;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Describe(child, names, text);
            }
        }

        /// <summary>
        /// The app's main thread: what the app posts back to it after an await runs in turn on the
        /// thread that runs the command.
        /// </summary>
        class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state) => queue.Add((callback, state));

            /// <summary>Runs the action, then all it leads to until the app is quiet.</summary>
            public void Run(Action action)
            {
                SynchronizationContext outer = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                    Stopwatch quiet = Stopwatch.StartNew();
                    // Unlike Android's main looper, which runs for the life of the app, this loop
                    // returns once 50 ms pass with no posted callback and no HTTP request in
                    // flight. Each callback run, and each empty 10 ms wait while a request is out,
                    // restarts that clock.
                    while (quiet.ElapsedMilliseconds < 50)
                    {
                        if (queue.TryTake(out (SendOrPostCallback Callback, object State) item, 10))
                        {
                            item.Callback(item.State);
                            quiet.Restart();
                        }
                        else if (HttpWatch.InFlight > 0)
                        {
                            quiet.Restart();
                        }
                    }
                }
                finally
                {
                    SetSynchronizationContext(outer);
                }
            }
        }

        /// <summary>Counts the HTTP requests in flight, through the HTTP client's own events.</summary>
        class HttpWatch : EventListener
        {
            static int inFlight;

            public static int InFlight => Volatile.Read(ref inFlight);

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                {
                    EnableEvents(source, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                {
                    Interlocked.Increment(ref inFlight);
                }
                else if (e.EventName == "RequestStop")
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }
        }
    }
}
