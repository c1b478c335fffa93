// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets up the stand-in device's platform
// services and registrations, and the activity's LoadApplication shows the app's pages: it prints a
// line for each page shown, sends it Appearing, and creates the registered renderer of each element
// on it; the page it covers gets Disappearing, and the page shown again after a pop gets Appearing.
// Alerts are printed with their buttons; the user, not the device, answers them. Application.Properties
// are kept in a file in the app's files folder and saved when the activity pauses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // Android gives each app an existing files folder.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/", "Documents"));
            Device.PlatformServices = new DevicePlatformServices();
            DependencyService.Register<ISystemResourcesProvider, DeviceResourcesProvider>();
            DependencyService.Register<IDeserializer, DeviceProperties>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class DeviceResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties, kept between starts in one file in the app's files folder.
        class DeviceProperties : IDeserializer
        {
            static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Properties.xml");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FileName))
                {
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                }
                using (var stream = File.OpenRead(FileName))
                {
                    return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
                }
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(FileName))
                {
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
                return Task.CompletedTask;
            }
        }

        class DevicePlatformServices : IPlatformServices
        {
            /// <summary>
            /// Work is never marshalled: BeginInvokeOnMainThread runs the action at once on the
            /// calling thread, unlike Android, which posts it to the UI thread.
            /// </summary>
            public bool IsInvokeRequired => false;
            /// <summary>
            /// Always Light here; on Android it follows the system's dark mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new DeviceTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            /// <summary>
            /// Every named size is 14 here, whereas Android gives each NamedSize its own value.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => new DeviceStorage();
            public void OpenUriAction(Uri uri) => Console.WriteLine("[device] open " + uri);
            public void QuitApplication() { }
            /// <summary>
            /// Returns an empty size instead of measuring a native view as Android does.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }
        }

        // The app's cache folder, where Forms keeps downloaded images.
        class DeviceStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Path.GetTempPath(), "elnera-cache", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class DeviceTicker : Ticker
        {
            /// <summary>
            /// The ticker is never started, so Forms animations do not advance here, unlike
            /// Android, where the ticker drives them frame by frame.
            /// </summary>
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : class
    {
        protected ViewRenderer(Context context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        public global::Android.Content.Res.Resources Resources { get; } = new global::Android.Content.Res.Resources();

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        /// <summary>
        /// Only stores the control; the Android renderer also adds the native view to its own
        /// layout.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    public class FormsAppCompatActivity : Context
    {
        Application application;
        Page shown;

        protected virtual void OnCreate(Bundle bundle)
        {
        }

        /// <summary>The user leaves the app: it is sent to sleep, which saves its properties.</summary>
        protected virtual void OnPause()
        {
            application?.SendSleepAsync().Wait();
        }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Device, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Device, Page.AlertSignalName, (page, alert) =>
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message + " [" + string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]"));
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
            application.ModalPushed += (s, e) => Show(e.Modal);
            Show(application.MainPage);
        }

        static readonly object Device = new object();

        void Show(Page page)
        {
            // A page queues its alerts until it is on the platform.
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (s, e) => Show(e.Page);
                navigationPage.Popped += (s, e) => Appear(navigationPage.CurrentPage);
                page = navigationPage.CurrentPage;
                page.IsPlatformEnabled = true;
            }
            Appear(page);
            CreateRenderers(page);
        }

        // The page shown covers the one shown before it.
        void Appear(Page page)
        {
            shown?.SendDisappearing();
            shown = page;
            Console.WriteLine("[device] shown: " + page.GetType().Name);
            page.SendAppearing();
        }

        static void CreateRenderers(Element element)
        {
            if (element is VisualElement visual && Registrar.Registered.GetHandlerType(element.GetType()) is Type rendererType)
            {
                ((IVisualElementRenderer)Activator.CreateInstance(rendererType, Forms.Context)).SetElement(visual);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                CreateRenderers(child);
            }
        }
    }
}
