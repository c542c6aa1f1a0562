// Stand-in for the Android platform's services (part of the Android platform stand-in, not served by any registry):
// what Xamarin.Forms.Platform.Android's Forms.Init installs, done plainly for a screen without pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public static class HeadlessForms
    {
        public static MainLoop Loop { get; private set; }

        public static void Init(MainLoop loop)
        {
            Loop = loop;
            SynchronizationContext.SetSynchronizationContext(loop);
            // The idiom is always Phone in this stub, while Forms.Init on Android chooses Phone or
            // Tablet from the screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.Info = new HeadlessDeviceInfo();
            Device.PlatformServices = new HeadlessPlatformServices(loop);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
            if (!_logging)
            {
                _logging = true;
                Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine($"[xf-log] {category}: {message}")));
            }
        }

        static bool _logging;

        // The app's data folder: Preferences, Application.Properties and downloads (StandIn.DataDirectory). It also
        // becomes HOME (read through the managed environment), so Environment.SpecialFolder.Personal, which .NET on
        // Linux maps to $HOME/Documents when that folder exists, is <data>/Documents: the app's own files folder, as
        // Personal is on Android.
        public static void UseDataDirectory(string path)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.Combine(path, "Documents"));
            Xamarin.Essentials.StandIn.DataDirectory = path;
            Environment.SetEnvironmentVariable("HOME", path);
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();
        readonly MainLoop _loop;

        public HeadlessPlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This stub always reports Light, while the Android platform reports Dark when the
        /// system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(() =>
            {
                if (timer != null && !callback())
                {
                    timer.Dispose();
                    timer = null;
                }
            }), null, interval, interval);
        }

        // Crude text metrics: enough for layout code that measures.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize;
            switch (view)
            {
                case Label l: text = l.Text; fontSize = l.FontSize; break;
                case Button b: text = b.Text; fontSize = b.FontSize; break;
                case Entry e: text = e.Text ?? e.Placeholder; fontSize = e.FontSize; break;
                default: text = null; fontSize = 14; break;
            }
            double width = Math.Max(1, (text ?? "").Length) * fontSize * 0.55;
            double height = fontSize * 1.3;
            if (view is Button || view is Entry)
                height += 20;
            if (!double.IsInfinity(widthConstraint))
                width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, height));
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, while the Android platform looks up its
        /// named system colours, such as the accent.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// This stub only prints the address, while the Android platform starts a browser activity
        /// for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[device] Browser " + uri);
        public void QuitApplication() => Console.WriteLine("[platform] quit");
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        // The app's isolated storage (Forms keeps its image cache there): a folder under StandIn.DataDirectory.
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new HeadlessIsolatedStorage(Path.Combine(Xamarin.Essentials.StandIn.DataDirectory, "isolated"));
    }

    public class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public HeadlessIsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public class HeadlessTicker : Ticker
    {
        readonly MainLoop _loop;
        Timer _timer;

        public HeadlessTicker(MainLoop loop)
        {
            _loop = loop;
        }

        /// <summary>
        /// A fixed 16 ms timer takes the place of Android's per-frame animation callbacks, so
        /// animations step about 60 times a second whatever the display.
        /// </summary>
        protected override void EnableTimer() => _timer = new Timer(_ => _loop.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    // A 360x640 phone at 3x.
    public class HeadlessDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed and never change, unlike the Android device info, which reads the
        /// display and follows rotation.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }
    }

    // Application.Properties, kept in StandIn.DataDirectory/PropertyStore.forms as the Android platform does
    // (DataContractSerializer of the dictionary).
    public class HeadlessDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Xamarin.Essentials.StandIn.DataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            try
            {
                if (File.Exists(FilePath))
                {
                    using (var stream = File.OpenRead(FilePath))
                        result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[platform] could not read Application.Properties: " + e.Message);
            }
            return Task.FromResult(result ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Xamarin.Essentials.StandIn.DataDirectory);
            using (var stream = File.Create(FilePath))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }
}
