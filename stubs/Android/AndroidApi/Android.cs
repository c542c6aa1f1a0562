// Stand-in for the Android API that the head calls (not served by any registry; no Android here): contexts,
// activities, intents, toasts, files and the external storage folder. Opening a file prints what would open it.
using System;
using System.IO;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NewDocument = 0x80000,
    }

    public class Context
    {
        public Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Android.App.Application.PackageNameValue;

        // Only ACTION_VIEW of a file exists here: it prints what would be opened.
        public virtual void StartActivity(Intent intent)
        {
            if (intent == null)
                throw new ArgumentNullException(nameof(intent));
            if (intent.Action != Intent.ActionView || intent.Data == null)
                throw new InvalidOperationException("No activity found to handle " + intent);
            Console.WriteLine($"[android] open {intent.Data.FilePath ?? intent.Data.ToString()} as {intent.Type}");
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        // Flags change nothing here: StartActivity only prints what would open.
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} }}";
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public class Application : Context
    {
        internal const string PackageNameValue = "altavel.droid";
        static readonly Application _instance = new Application();

        // The process-wide application context.
        public static Context Context => _instance;
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        // What Android does when it starts the activity.
        public void PerformCreate(Bundle savedInstanceState = null) => OnCreate(savedInstanceState);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        // A folder under StandIn.DataDirectory, with its Download folder present as on a phone.
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(Xamarin.Essentials.StandIn.DataDirectory, "external");
                Directory.CreateDirectory(Path.Combine(path, DirectoryDownloads));
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Net
{
    // A content:// URI handed out by FileProvider; FilePath is the file it stands for.
    public class Uri
    {
        readonly string _text;

        public Uri(string text, string filePath = null)
        {
            _text = text;
            FilePath = filePath;
        }

        public string FilePath { get; }

        public override string ToString() => _text;
    }
}

namespace Android.Widget
{
    using Android.Content;

    public enum ToastLength { Short = 0 }

    public class Toast
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("[android] toast " + _text);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool SetReadable(bool readable) => Exists();
    }
}

namespace AndroidX.Core.Content
{
    using Android.Content;

    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            return new Android.Net.Uri($"content://{authority}/files/{System.Uri.EscapeDataString(file.Name)}", file.AbsolutePath);
        }
    }
}
