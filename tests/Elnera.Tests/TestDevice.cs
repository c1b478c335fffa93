/*
 * Drives the Android app from tests as one device. New gives each test an empty home folder, a
 * fixed device id, a network switch, captured console output and an alert handler, then Start
 * relaunches the app after wiping in-memory static state. The remaining helpers find the page on
 * screen, poll for pages and alerts, walk the element tree, and fill fields or fire taps and
 * clicks. Tests run one at a time because this state is static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Elnera.Example;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnera.Tests
{
    /// <summary>
    /// A fresh stand-in device for each test: its own files folder, the app started through
    /// MainActivity, the alerts it shows answered by the test.
    /// </summary>
    public static class TestDevice
    {
        /// <summary>
        /// Saved before any test swaps CrossConnectivity.Current, so SetOnline(true) can put the
        /// machine's own connectivity back.
        /// </summary>
        static readonly IConnectivity MachineNetwork = CrossConnectivity.Current;
        /// <summary>
        /// A fixed subscriber key, so the Unsubscribe in New removes the previous test's handler
        /// before a new one is added and no alert is recorded twice.
        /// </summary>
        static readonly object User = new object();
        static Xamarin.Forms.Platform.Android.FormsAppCompatActivity activity;

        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public static StringWriter Screen { get; private set; }
        public static bool Answer { get; set; }

        public static string FilesFolder => Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents");
        public static string BookFolder => Path.Combine(FilesFolder, "BookFolder");

        /// <summary>
        /// Reports no connection through IsConnected.
        /// </summary>
        class Offline : IConnectivity
        {
            public bool IsConnected => false;
        }

        public static void New()
        {
            // A new temporary HOME on each call gives every test empty folders, and FilesFolder
            // and BookFolder follow it because both are built from HOME.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("elnera-device").FullName);
            // The same phone each time, so the shop counts one device for all tests.
            Directory.CreateDirectory(FilesFolder);
            File.WriteAllText(Path.Combine(FilesFolder, "device.id"), "test-phone");
            // Cleared so a value set by an earlier test does not carry over.
            Environment.SetEnvironmentVariable("ELNERA_DEVICE_ACCOUNT", null);
            SetOnline(true);
            Alerts.Clear();
            Console.SetOut(Screen = new StringWriter());
            MessagingCenter.Unsubscribe<Page, AlertArguments>(User, Page.AlertSignalName);
            // Each alert is recorded and answered with the current Answer, so a test sets Answer
            // before the step that raises the alert. The lock guards against WaitForAlert reading
            // the list at the same moment.
            MessagingCenter.Subscribe<Page, AlertArguments>(User, Page.AlertSignalName, (page, alert) =>
            {
                lock (Alerts) Alerts.Add(alert);
                alert.SetResult(Answer);
            });
            NewProcess();
        }

        public static void SetOnline(bool online) => CrossConnectivity.Current = online ? MachineNetwork : new Offline();

        /// <summary>A new app process starts with none of the last one's settings in memory.</summary>
        static void NewProcess()
        {
            // Clears the database, the persisted-settings dictionary and the LoadedFromDb flag
            // through reflection on their non-public static fields.
            App.database = null;
            var settings = typeof(SharedSettings);
            ((Dictionary<string, PersistedSetting>)settings.GetField("AllPersistedSettings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            settings.GetField("LoadedFromDb", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>Starts the app in a new process on the current device, as the launcher does.</summary>
        public static App Start()
        {
            // Resetting before launch means only what earlier starts wrote to disk reaches the new
            // start.
            NewProcess();
            activity = Launcher.LaunchMainActivity();
            return (App)Application.Current;
        }

        /// <summary>The user leaves the app, as before the process ends.</summary>
        public static void Leave() => Launcher.Leave(activity);

        public static Page Shown()
        {
            var page = Application.Current.MainPage;
            // The top modal page wins over the main page, and a NavigationPage is unwrapped, so a
            // modal NavigationPage showing SignIn yields SignIn.
            var modal = page.Navigation.ModalStack.LastOrDefault();
            page = modal ?? page;
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        public static T WaitFor<T>(Func<T> probe, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            T value;
            // Polls every 50 ms until the probe gives a set value or the deadline passes. On
            // timeout it returns the last unset value, false or null, rather than throwing.
            while (!IsSet(value = probe()) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            return value;
        }

        /// <summary>
        /// A bool counts as set only when true. Anything else counts when it is not null, so other
        /// value types count at once.
        /// </summary>
        static bool IsSet<T>(T value) => value is bool b ? b : value != null;

        public static TPage WaitForPage<TPage>() where TPage : Page => WaitFor(() => Shown() as TPage);

        public static AlertArguments WaitForAlert(string message) =>
            WaitFor(() => { lock (Alerts) return Alerts.FirstOrDefault(a => a.Message == message || a.Title == message); });

        /// <summary>
        /// Depth-first, with each child yielded before its descendants. The root itself is never
        /// yielded.
        /// </summary>
        public static IEnumerable<T> All<T>(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T match) yield return match;
                foreach (var inner in All<T>(child)) yield return inner;
            }
        }

        public static Page TypeSignIn(string userName, string password)
        {
            var page = WaitForPage<Elnera.Views.SignIn>();
            page.FindByName<Elnera.CustomControls.FloatingLabelInput>("txtUsername").Text = userName;
            page.FindByName<Elnera.CustomControls.FloatingLabelInput>("txtPassword").Text = password;
            return page;
        }

        public static Elnera.Views.GalleryPage SignIn(string userName = "reader@elnera.example", string password = "Secret123")
        {
            // Returns null if the gallery does not appear within the default 20 seconds after
            // Login is tapped.
            Tap(TypeSignIn(userName, password), "Login");
            return WaitForPage<Elnera.Views.GalleryPage>();
        }

        public static void Logout()
        {
            var titleView = NavigationPage.GetTitleView(Shown());
            // Single throws unless the title view holds exactly one tap recognizer.
            All<View>(titleView).SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().Single().Command.Execute(null);
        }

        public static DLToolkit.Forms.Controls.FlowListView BookList(Page gallery) =>
            All<DLToolkit.Forms.Controls.FlowListView>(gallery).Single();

        /// <summary>Taps a book in the gallery's list as often as its gesture needs.</summary>
        public static void TapBook(Page gallery, string title, int taps = 1)
        {
            var list = BookList(gallery);
            var items = (IList<Book>)list.ItemsSource;
            // Single throws if no book has that title or several do. The index then picks the
            // templated cell in the same position.
            var index = items.IndexOf(items.Single(b => b.Title == title));
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
            // Chosen by NumberOfTapsRequired, so taps 2 picks the double-tap recognizer. Its
            // command runs directly with its parameter.
            var tap = cell.View.GestureRecognizers.OfType<TapGestureRecognizer>().Single(g => g.NumberOfTapsRequired == taps);
            tap.Command.Execute(tap.CommandParameter);
        }

        public static void Tap(Page page, string buttonText) =>
            ((IButtonController)All<Button>(page).Single(b => b.Text == buttonText)).SendClicked();
    }
}
