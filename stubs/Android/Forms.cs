// Stand-in of Xamarin.Forms' Android platform: Forms.Init gives Forms its platform services
// (runtime Android, the phone's UI thread), and LoadApplication sets the app up, sends its
// pages' appearing and disappearing, and keeps its alerts open on the phone until answered.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            // Screen size and scale are fixed here at 1080 by 1920 pixels, 360 by 640 units and a
            // factor of 3 on every run, whereas Forms on Android reads them from the phone's
            // display.
            Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            IsInitialized = true;
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Returns an empty dictionary here, so the Device.Styles entries that Forms' Android
            /// resources provider fills in are absent.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            static readonly HttpClient client = new HttpClient();

            public bool IsInvokeRequired => !Phone.Ui.IsCurrent;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always light here, whereas Forms on Android follows the phone's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Phone.Ui.Run(action);
            public Ticker CreateTicker() => new PhoneTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            /// <summary>
            /// Every named size is 14 here, whatever the name or element type, whereas Forms on
            /// Android gives a different size for each name.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => client.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            /// <summary>
            /// Only prints the address here, whereas Forms on Android starts an activity to view
            /// it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);
            /// <summary>
            /// Does nothing here, so the app keeps running, whereas Forms on Android closes its
            /// activity.
            /// </summary>
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures 100 by 20 here, whatever its constraints, whereas Forms on
            /// Android measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Phone.Ui.Run(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
        }

        /// <summary>
        /// The app's store (Forms keeps its image cache there) in the app's private folder.
        /// </summary>
        class Store : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => Phone.Ui.Run(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        static readonly object alerts = new object();

        public void LoadApplication(Application application)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) => Phone.Alert = alert);
            application.PropertyChanging += (s, e) => { if (e.PropertyName == "MainPage") application.MainPage?.SendDisappearing(); };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") Show(application.MainPage); };
            application.SendStart();
            Show(application.MainPage);
        }

        /// <summary>
        /// Enables the page and the pages it holds, and sends appearing to the page shown.
        /// </summary>
        static void Show(Page page)
        {
            Enable(page);
            page.SendAppearing();
        }

        static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                foreach (var held in navigation.Navigation.NavigationStack)
                    Enable(held);
                navigation.Pushed += (s, e) => { Previous(navigation)?.SendDisappearing(); Show(e.Page); };
                navigation.Popped += (s, e) => { e.Page.SendDisappearing(); navigation.CurrentPage.SendAppearing(); };
            }
            if (page is TabbedPage tabs)
            {
                foreach (var held in tabs.Children)
                    Enable(held);
                Page current = tabs.CurrentPage;
                tabs.CurrentPageChanged += (s, e) => { current?.SendDisappearing(); current = tabs.CurrentPage; current.SendAppearing(); };
            }
        }

        static Page Previous(NavigationPage navigation)
        {
            var stack = navigation.Navigation.NavigationStack;
            return stack.Count > 1 ? stack[stack.Count - 2] : null;
        }
    }
}
