// Part of the Android platform stand-in (not served by any registry): points this process's HttpClients at the
// server stand-in (its CONNECT proxy and its certificate), for hosts that start everything in-process (tests).
//
// Measured on .NET 10.0 / Linux (Debian 12, OpenSSL 3): inside a running process, before any HttpClient use,
// - Environment.SetEnvironmentVariable("HTTPS_PROXY"/"HTTP_PROXY", ...) IS honoured (HttpClient reads the proxy
//   settings through the managed environment when it is first used);
// - Environment.SetEnvironmentVariable("SSL_CERT_FILE", pem) is NOT: .NET on Unix keeps a managed copy of the
//   environment and the certificate store is read natively (getenv), so the result is "PartialChain";
// - libc setenv("SSL_CERT_FILE", pem) before the first TLS handshake IS honoured; after a handshake the root store
//   has been loaded already and a later setenv changes nothing.
// Starting the process with the variables set (what stubs/start does) works too.
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace Headless
{
    public static class Network
    {
        [DllImport("libc", EntryPoint = "setenv")]
        static extern int NativeSetEnv(string name, string value, int overwrite);

        // Call before anything in the process makes an HTTPS request.
        public static void UseServer(string proxyUrl, string certPemPath)
        {
            Environment.SetEnvironmentVariable("HTTPS_PROXY", proxyUrl);
            Environment.SetEnvironmentVariable("HTTP_PROXY", proxyUrl);
            Environment.SetEnvironmentVariable("NO_PROXY", null);
            HttpClient.DefaultProxy = new WebProxy(proxyUrl);
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", certPemPath);
            NativeSetEnv("SSL_CERT_FILE", certPemPath, 1);
        }
    }
}
