// Stand-in for Xamarin.Essentials actions that leave the app (replaces the served package, whose netstandard build throws
// on this platform): Browser, PhoneDialer, Clipboard, Vibration print what they would do; FilePicker asks the host.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred = 0 }

    public enum BrowserTitleMode { Show = 1 }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), new BrowserLaunchOptions());
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), new BrowserLaunchOptions { LaunchMode = launchMode });
        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => OpenAsync(new Uri(uri), options);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            // Unlike Xamarin.Essentials, which opens the URI in a browser, this stub only prints
            // it and always reports true.
            StandIn.Print("[device] Browser " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            StandIn.Print("[device] PhoneDialer " + number);
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            // Unlike Xamarin.Essentials, the text is only printed and is not put on any clipboard.
            StandIn.Print("[device] Clipboard " + text);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) => StandIn.Print("[device] Vibrate " + (int)duration.TotalMilliseconds);
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; }
    }

    public static class FilePicker
    {
        // Asks the host (the text screen: `photo <file>`); null when cancelled or nobody can answer.
        public static async Task<FileResult> PickAsync()
        {
            var ask = StandIn.AskForFile;
            if (ask == null)
                return null;
            var path = await ask("pick a file");
            return string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }
}
