// Stand-in for Microsoft.AppCenter and Microsoft.AppCenter.Crashes (not served by any registry): starting the service prints one line, once per process; nothing is sent anywhere.
using System;
using System.Threading;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static int _started;

        public static void Start(string appSecret, params Type[] services)
        {
            if (Interlocked.Exchange(ref _started, 1) == 0)
                Console.WriteLine("[appcenter] start");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    // The crash-reporting service, named only as typeof(Crashes) in AppCenter.Start.
    public static class Crashes
    {
    }
}
