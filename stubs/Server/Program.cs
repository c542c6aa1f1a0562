// Stand-in for altavel's REST back end (portal.example / stage.portal.example and the other *.example
// hosts the app names) and for the sign-in service (login.microsoftonline.com token endpoint, Graph
// "me"). The real services are not reachable here. One process serves them all on loopback:
// HTTPS (Kestrel, a certificate made at start for every host name), plain HTTP, and a CONNECT proxy,
// so the app runs unchanged with HTTPS_PROXY/HTTP_PROXY=http://127.0.0.1:<proxy> and SSL_CERT_FILE=<pem>.
// Data lives in memory, seeded from data.json; writes are not saved. With --sessions the portal sessions are kept in
// a file, so they outlive a restart of this stand-in as a real portal's sessions outlive the app's.
//
//   Server --port <https port, 0 = any> --proxy-port <port, 0 = any> --cert <pem path>
//
// Prints "READY https=<port> proxy=<port>" once listening; runs until killed or standard input closes.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var options = new ServerOptions { CertPemPath = "server.pem", Log = Console.Error };
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": options.HttpsPort = int.Parse(value); i++; break;
                    case "--proxy-port": options.ProxyPort = int.Parse(value); i++; break;
                    case "--cert": options.CertPemPath = value; i++; break;
                    case "--data": options.DataPath = value; i++; break;
                    case "--sessions": options.SessionsPath = value; i++; break;
                    case "--quiet": options.Log = null; break;
                    default:
                        Console.Error.WriteLine("usage: Server --port <https port> --proxy-port <port> --cert <pem path> [--data <data.json>] [--sessions <file>] [--quiet]");
                        return 2;
                }
            }

            var done = new TaskCompletionSource();
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.TrySetResult(); });

            await using var server = await ServerHost.StartAsync(options);
            Console.Out.WriteLine($"READY https={server.HttpsPort} proxy={server.ProxyPort}");
            Console.Out.Flush();

            // A job started with "&" in a script gets /dev/null as input; that is not a closed pipe.
            if (!StdinIsDevNull())
            {
                var reader = new Thread(() =>
                {
                    try
                    {
                        var input = Console.OpenStandardInput();
                        var buffer = new byte[256];
                        while (input.Read(buffer, 0, buffer.Length) > 0) { }
                    }
                    catch (Exception) { }
                    done.TrySetResult();
                }) { IsBackground = true };
                reader.Start();
            }

            await done.Task;
            return 0;
        }

        private static bool StdinIsDevNull()
        {
            try
            {
                var target = new FileInfo("/proc/self/fd/0").LinkTarget;
                return target == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
