// Stand-in for the back end: starts everything in-process (Kestrel HTTPS + HTTP on loopback, the proxy,
// the store and the routes). Program uses it; tests can call ServerHost.StartAsync directly.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class ServerOptions
    {
        /// <summary>HTTPS port on 127.0.0.1; 0 = any free port.</summary>
        public int HttpsPort { get; set; }
        /// <summary>Proxy port on 127.0.0.1; 0 = any free port.</summary>
        public int ProxyPort { get; set; }
        /// <summary>Where the CA PEM is written; null = a file in the temp folder.</summary>
        public string CertPemPath { get; set; }
        /// <summary>Seed data; null = data.json beside the assembly.</summary>
        public string DataPath { get; set; }
        /// <summary>File the portal sessions are kept in; null = memory only.</summary>
        public string SessionsPath { get; set; }
        /// <summary>One line per request and proxy refusal; null = quiet.</summary>
        public TextWriter Log { get; set; }
    }

    public static class ServerHost
    {
        /// <summary>The area route files; each adds its routes to the app and the store.</summary>
        private static void MapRoutes(WebApplication app, Store store)
        {
            SessionRoutes.Map(app, store);
            UserRoutes.Map(app, store);
            DictionaryRoutes.Map(app, store);
            FileRoutes.Map(app, store);
            PlaceRoutes.Map(app, store);
            ServiceRoutes.Map(app, store);
            SpecialToolRoutes.Map(app, store);
            FeedbackRoutes.Map(app, store);
            SiteRoutes.Map(app, store);
            SiteProductRoutes.Map(app, store);
            ProductRoutes.Map(app, store);
            NewProductRoutes.Map(app, store);
            IssueRoutes.Map(app, store);
            FavoriteRoutes.Map(app, store);
        }

        public static async Task<ServerHandle> StartAsync(ServerOptions options = null)
        {
            options = options ?? new ServerOptions();
            var baseDir = AppContext.BaseDirectory;
            var pemPath = options.CertPemPath ?? Path.Combine(Path.GetTempPath(), "altavel-server-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".pem");
            var store = new Store(options.DataPath ?? Path.Combine(baseDir, "data.json"), Path.Combine(baseDir, "files"), options.SessionsPath);
            var cert = Certificates.Create(pemPath);

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = baseDir, Args = Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, options.HttpsPort, o => o.UseHttps(cert));
                k.Listen(IPAddress.Loopback, 0);
            });
            var app = builder.Build();

            var log = options.Log;
            if (log != null)
            {
                app.Use(async (ctx, next) =>
                {
                    await next();
                    var note = ctx.Items.TryGetValue("note", out var n) ? "  (" + n + ")" : "";
                    lock (log) log.WriteLine($"[server] {ctx.Request.Method} {ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}{note}");
                });
            }

            MapRoutes(app, store);
            app.MapFallback("{*path}", store.Routes.Handle);

            await app.StartAsync();
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            int httpsPort = addresses.Where(a => a.StartsWith("https://")).Select(a => new Uri(a).Port).First();
            int httpPort = addresses.Where(a => a.StartsWith("http://")).Select(a => new Uri(a).Port).First();

            var proxy = new ConnectProxy(options.ProxyPort, httpsPort, httpPort, log);
            proxy.Start();
            return new ServerHandle(app, proxy, store, pemPath, options.CertPemPath == null, httpsPort, proxy.Port);
        }
    }

    public sealed class ServerHandle : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly ConnectProxy _proxy;
        private readonly bool _deletePem;

        internal ServerHandle(WebApplication app, ConnectProxy proxy, Store store, string pemPath, bool deletePem, int httpsPort, int proxyPort)
        {
            _app = app; _proxy = proxy; Store = store; CertPemPath = pemPath; _deletePem = deletePem;
            HttpsPort = httpsPort; ProxyPort = proxyPort;
        }

        public Store Store { get; }
        /// <summary>The trust anchor for clients (SSL_CERT_FILE).</summary>
        public string CertPemPath { get; }
        public int HttpsPort { get; }
        public int ProxyPort { get; }
        /// <summary>For HTTPS_PROXY / HTTP_PROXY.</summary>
        public string ProxyUrl => "http://127.0.0.1:" + ProxyPort;

        public async ValueTask DisposeAsync()
        {
            await _proxy.DisposeAsync();
            await _app.StopAsync();
            await _app.DisposeAsync();
            if (_deletePem) File.Delete(CertPemPath);
        }
    }
}
