using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Messaging;
using SELTAVO;
using Xamarin.Forms;
using Xunit;

// The app keeps its state in statics, as one process a start: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELTAVO.Tests
{
    // Drives the app as a user would: starts it against the service stand-in, reads the page in front, taps, types and picks.
    public static class Driver
    {
        public static readonly string DataFolder = AppContext.BaseDirectory;
        /// <summary>
        /// Started once for the whole run, on a port the system picks; its first address becomes
        /// the app's proxy.
        /// </summary>
        static readonly Lazy<IWebProxy> Running = new Lazy<IWebProxy>(() =>
            new WebProxy(MobiService.Start("http://127.0.0.1:0", Path.Combine(DataFolder, "MobiData.json")).Urls.First()));

        // A proxy where nothing listens: the service is down.
        static IWebProxy Down()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopped at once: the port was free a moment ago and now nothing answers on it, so
            // connections are refused.
            listener.Stop();
            return new WebProxy("http://127.0.0.1:" + port);
        }

        // Points the app at the service stand-in, or at a port where nothing listens.
        public static void Service(bool up) => WebRequest.DefaultWebProxy = up ? Running.Value : Down();

        // Points the app at a proxy that lets its connections through to the service only once the returned action is called.
        public static Action HoldService()
        {
            // Starts the service if no test has yet.
            Uri service = ((WebProxy)Running.Value).Address;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TaskCompletionSource held = new TaskCompletionSource();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    // Each connection waits here; once released, later connections go straight
                    // through, bytes copied both ways until a side closes.
                    _ = held.Task.ContinueWith(_ =>
                    {
                        TcpClient server = new TcpClient(service.Host, service.Port);
                        client.GetStream().CopyToAsync(server.GetStream());
                        server.GetStream().CopyToAsync(client.GetStream());
                    });
                }
            });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // Call it once: a second call throws, the source being already completed.
            return () => held.SetResult();
        }

        public static string KeptLog => File.ReadAllText(Path.Combine(DataFolder, "MobiService.log"));

        // A new start of the app, as a new process would begin it on a screen this wide; the saved properties stay only when asked.
        public static App Start(bool serviceUp = true, bool keepProperties = false, int screenWidth = 0)
        {
            // Set before the App is built, so its first requests already go there.
            Service(serviceUp);
            SharedGlobals.sW = screenWidth;
            Application.PropertiesFile = Path.Combine(DataFolder, "Properties.json");
            // File.Delete does nothing when the file is missing, so a first run needs no check.
            if (!keepProperties) File.Delete(Application.PropertiesFile);
            // The statics outlive an App; each is reset so nothing from an earlier test carries
            // over.
            SharedGlobals.IsLoggedIn = false;
            SharedGlobals.UserDic.Clear();
            SharedGlobals.MyToolBox.Clear();
            SharedGlobals.ActualItemCount = 0;
            SharedGlobals.UserID = SharedGlobals.UserPWD = SharedGlobals.BarCodeData = string.Empty;
            SharedGlobals.SaveUserName = false;
            SharedGlobals.Region = 1;
            // Alerts asking a choice get false unless a test sets another answer.
            Page.Answer = alert => false;
            Page.Alerts.Clear();
            CrossMessaging.Current.Outbox.Clear();
            CrossMessaging.Current.EmailMessenger.CanSendEmail = true;
            App app = new App();
            app.SendStart();
            return app;
        }

        // Starts the app and logs in; the Home tab is then in front.
        public static App LoginAs(string user, string password, int screenWidth = 0)
        {
            App app = Start(screenWidth: screenWidth);
            Page logon = Until(() => Front as Logon);
            Type(logon, false, user);
            Type(logon, true, password);
            Tap(logon, "Login");
            Until(() => Front as Home);
            return app;
        }

        public static Page Front => Application.Current.PageInFront;

        // Brings a tab of HomeRoot to the front.
        public static Page Tab(string title)
        {
            TabbedPage root = (TabbedPage)Application.Current.MainPage;
            // StartsWith, as a title may carry a count, as in "MyList (2)".
            root.CurrentPage = root.Children.First(tab => tab.Title.StartsWith(title));
            return Front;
        }

        // The back button.
        public static void Back() => Front.Navigation.PopAsync();

        // What the service's data file holds, to compare with what a page shows.
        public static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "MobiData.json")));

        /// <summary>
        /// Only stream images can be read; a file image fails the cast. Each call asks the source
        /// for a new stream.
        /// </summary>
        public static byte[] Bytes(ImageSource source)
        {
            MemoryStream bytes = new MemoryStream();
            ((StreamImageSource)source).Stream().CopyTo(bytes);
            return bytes.ToArray();
        }

        public static T Until<T>(Func<T> what, int seconds = 20) where T : class
        {
            // Asks at least once even with 0 seconds, then every 20 ms; a timeout fails the test
            // naming the page in front.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            for (T found = what(); ; found = what())
            {
                if (found != null) return found;
                Assert.True(DateTime.Now < end, "timed out; in front: " + Front);
                Thread.Sleep(20);
            }
        }

        public static T Until<T>() where T : Page => Until(() => Front as T);

        /// <summary>
        /// First throws when nothing matches, failing the test at this step.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            root.Descendants().OfType<T>().First(view => match == null || match(view));

        public static string[] Texts(Element root) => root.Descendants().OfType<Label>().Select(label => label.Text).ToArray();

        /// <summary>
        /// Matched on trimmed text, so spaces around a button's text do not matter.
        /// </summary>
        public static void Tap(Element root, string text) => Find<Button>(root, button => button.Text.Trim() == text).SendClicked();

        public static void Type(Element root, bool password, string text) => Find<Entry>(root, entry => entry.IsPassword == password).Text = text;

        /// <summary>
        /// An item not in the list gives index -1.
        /// </summary>
        public static void Pick(Picker picker, string item) => picker.SelectedIndex = picker.Items.IndexOf(item);

        // The next alert shown.
        public static Alert NextAlert() => Until(() => Page.Alerts.TryDequeue(out Alert alert) ? alert : null);

        // Selects the row of a list whose cell shows this text.
        public static void Select(ListView list, string text) => list.SelectedItem = Row(list, text).BindingContext;

        /// <summary>
        /// The first cell with a label of exactly this text.
        /// </summary>
        public static Cell Row(ListView list, string text) => list.Cells.First(cell => Texts(cell).Contains(text));
    }
}
