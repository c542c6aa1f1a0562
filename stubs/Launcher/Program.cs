// The phone (stand-in for an Android device, not served by any registry): makes the UI thread, starts the head's
// MainActivity as Android would, then reads commands from standard input and prints the screen after each one.
//   Launcher [--offline]
using System;
using System.Linq;
using System.Threading;
using altavel.Droid;
using Headless;
using Xamarin.Essentials;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HeadlessForms.UseDataDirectory(StandIn.DataDirectory);
            StandIn.Offline = args.Contains("--offline");

            var loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            var screen = new TextScreen(loop);
            try
            {
                new MainActivity().PerformCreate();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[launcher] the app did not start: " + e);
                return 1;
            }

            // Commands come from another thread; each waits for its screen, so piped scripts stay in step.
            var stop = new CancellationTokenSource();
            var echo = Console.IsInputRedirected;
            var reader = new Thread(() =>
            {
                try
                {
                    Console.WriteLine(screen.Settle());
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        if (echo)
                            Console.WriteLine("\n> " + line);
                        else
                            Console.WriteLine();
                        if (line.Trim() == "quit")
                            break;
                        Console.WriteLine(screen.Command(line));
                    }
                    // Android stops the activity when the user leaves: the app goes to sleep.
                    loop.Send(() => screen.App?.SendSleep());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[launcher] " + e);
                }
                finally
                {
                    stop.Cancel();
                }
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();
            loop.RunForever(stop.Token);
            return 0;
        }
    }
}
