// Stand-in for Xamarin.Essentials (replaces the served package, whose netstandard build throws on this platform):
// the settings the host (launcher, text screen, tests) gives the device stand-ins.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class StandIn
    {
        static string _dataDirectory;

        // Where Preferences are kept (preferences.json) and downloads go. Default: env ALTAVEL_DATA, else ~/.altavel.
        public static string DataDirectory
        {
            get
            {
                if (_dataDirectory == null)
                {
                    var env = Environment.GetEnvironmentVariable("ALTAVEL_DATA");
                    _dataDirectory = string.IsNullOrEmpty(env)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".altavel")
                        : env;
                }
                return _dataDirectory;
            }
            set { _dataDirectory = value; }
        }

        // True: Connectivity reports no network and Geocoding fails.
        public static bool Offline { get; set; }

        // Set by the text screen: asked with a short prompt, completes with a file path or null (cancelled).
        public static Func<string, Task<string>> AskForFile { get; set; }

        // Lines the device prints (browser, dialer, clipboard, vibration).
        internal static void Print(string line) => Console.WriteLine(line);
    }
}
