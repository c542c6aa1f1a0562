// Stand-in for the back end: the dispatcher for the portal's relative routes. The app calls routes such
// as "myib-route?url=/Site.svc/details/100101?email=a@b.c&format=json", "servis-sites?url=installation%2F...",
// "site-app?url=%2F%3FsiteId%3D100101" or plain "servis-dictionaries-countries"; they arrive as
// https://portal.example/<outer>?url=<inner path and query>. Areas register handlers by outer route and
// inner path pattern:
//
//   store.Route("myib-route", "/Site.svc/details/{id}", call => new { Item = ... });
//   store.Route("servis-dictionaries-countries", null, call => ...);          // null: no url= needed
//   store.Route("stage/myIB/api/QrCode", null, h, hosts: new[] { Hosts.Portal }); // absolute app URLs too
//
// Pattern segments: literal (case-insensitive), "{name}" = one segment (unescaped once more, since the
// app double-escapes path values), "{*name}" = the rest. First registered match wins. A handler runs
// under store.Sync and returns an IResult (sent as is), null (404) or any other object (sent as JSON,
// property names unchanged). Without a live session the dispatcher answers 401 unless anonymous.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    public sealed class InnerRoutes
    {
        private readonly Store _store;
        private readonly List<Entry> _entries = new List<Entry>();

        public InnerRoutes(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// outer: the request path without the leading "/" (e.g. "myib-route", "servis/User/UserPrivilegesForSite").
        /// innerPattern: pattern for the path part of the url= parameter, or null to ignore url=.
        /// hosts: where the route is served; null = the two portal hosts.
        /// </summary>
        public void Add(string outer, string innerPattern, Func<RouteCall, object> handler, bool anonymous = false, string[] hosts = null)
        {
            lock (_entries)
            {
                _entries.Add(new Entry
                {
                    Outer = outer.Trim('/'),
                    Pattern = innerPattern == null ? null : Split(innerPattern),
                    Handler = handler,
                    Anonymous = anonymous,
                    Hosts = hosts ?? Hosts.Portals,
                });
            }
        }

        /// <summary>Runs the matching handler; answers 404 when nothing matches.</summary>
        public async Task Handle(HttpContext http)
        {
            var host = http.Request.Host.Host;
            var outer = (http.Request.Path.Value ?? "").Trim('/');
            string url = http.Request.Query["url"];
            string innerPath = null, innerQuery = null;
            if (url != null)
            {
                int q = url.IndexOf('?');
                innerPath = q < 0 ? url : url.Substring(0, q);
                innerQuery = q < 0 ? null : url.Substring(q);
            }

            Entry entry = null;
            Dictionary<string, string> values = null;
            lock (_entries)
            {
                foreach (var e in _entries)
                {
                    if (!e.Hosts.Any(h => Json.Same(h, host)) || !Json.Same(e.Outer, outer)) continue;
                    if (e.Pattern == null) { values = new Dictionary<string, string>(); entry = e; break; }
                    if (innerPath == null) continue;
                    values = Match(e.Pattern, Split(innerPath));
                    if (values != null) { entry = e; break; }
                }
            }

            if (entry == null)
            {
                http.Items["note"] = "no stand-in route";
                await Reply.Json(new { Status = "ERROR", StatusText = "Not Found", Description = "No stand-in route for " + outer + (url != null ? " url=" + url : "") }, 404).ExecuteAsync(http);
                return;
            }

            var user = _store.UserFor(http);
            if (user == null && !entry.Anonymous)
            {
                http.Items["note"] = "no session";
                await Reply.Json(new { Status = "ERROR", StatusText = "Unauthorized", Description = "No valid session" }, 401).ExecuteAsync(http);
                return;
            }

            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (innerQuery != null)
            {
                foreach (var kv in QueryHelpers.ParseQuery(innerQuery)) query[kv.Key] = kv.Value.ToString();
            }
            foreach (var kv in http.Request.Query)
            {
                if (!Json.Same(kv.Key, "url") && !query.ContainsKey(kv.Key)) query[kv.Key] = kv.Value.ToString();
            }

            IFormCollection form = null;
            string body = null;
            if (http.Request.HasFormContentType)
            {
                form = await http.Request.ReadFormAsync();
            }
            else if (http.Request.ContentLength > 0 || http.Request.Headers.TransferEncoding.Count > 0)
            {
                using var reader = new StreamReader(http.Request.Body);
                body = await reader.ReadToEndAsync();
            }

            var call = new RouteCall(http, _store, values, query, form, body, user);
            object result;
            lock (_store.Sync)
            {
                result = entry.Handler(call);
            }

            if (result is IResult r) await r.ExecuteAsync(http);
            else if (result == null) await Reply.Json(new { Status = "ERROR", StatusText = "Not Found", Description = "Not found" }, 404).ExecuteAsync(http);
            else await Reply.Json(result).ExecuteAsync(http);
        }

        private static string[] Split(string path)
        {
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        private static Dictionary<string, string> Match(string[] pattern, string[] segments)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pattern.Length; i++)
            {
                var p = pattern[i];
                if (p.StartsWith("{*") && p.EndsWith("}"))
                {
                    values[p.Substring(2, p.Length - 3)] = Uri.UnescapeDataString(string.Join("/", segments.Skip(i)));
                    return values;
                }
                if (i >= segments.Length) return null;
                if (p.StartsWith("{") && p.EndsWith("}")) values[p.Substring(1, p.Length - 2)] = Uri.UnescapeDataString(segments[i]);
                else if (!Json.Same(p, segments[i])) return null;
            }
            return segments.Length == pattern.Length ? values : null;
        }

        private sealed class Entry
        {
            public string Outer;
            public string[] Pattern;
            public Func<RouteCall, object> Handler;
            public bool Anonymous;
            public string[] Hosts;
        }
    }

    /// <summary>What a store.Route handler gets: the request, its parameters and the calling user.</summary>
    public sealed class RouteCall
    {
        private JsonNode _bodyJson;

        public RouteCall(HttpContext http, Store store, Dictionary<string, string> values,
            Dictionary<string, string> query, IFormCollection form, string body, JsonObject user)
        {
            Http = http; Store = store; Values = values; Query = query;
            Form = form; Body = body; User = user;
        }

        public HttpContext Http { get; }
        public Store Store { get; }
        /// <summary>Pattern captures, e.g. Values["id"].</summary>
        public Dictionary<string, string> Values { get; }
        /// <summary>Query of the inner url plus the outer query (without url=), e.g. email, format, lang, data.</summary>
        public Dictionary<string, string> Query { get; }
        /// <summary>Form fields and files of a form-encoded or multipart body; null otherwise.</summary>
        public IFormCollection Form { get; }
        /// <summary>Raw body when it is not a form (JSON posts); null when empty.</summary>
        public string Body { get; }
        /// <summary>The session's user record from data.json (null only for anonymous routes).</summary>
        public JsonObject User { get; }
        public string Email => User.Str("Email");

        /// <summary>A capture, else a query value, else a form field; null if none.</summary>
        public string this[string name]
        {
            get
            {
                if (Values.TryGetValue(name, out var v)) return v;
                if (Query.TryGetValue(name, out v)) return v;
                if (Form != null && Form.TryGetValue(name, out var f)) return f.ToString();
                return null;
            }
        }

        /// <summary>The body parsed as JSON (null when empty or not JSON).</summary>
        public JsonNode BodyJson
        {
            get
            {
                if (_bodyJson == null && !string.IsNullOrWhiteSpace(Body))
                {
                    try { _bodyJson = JsonNode.Parse(Body); } catch (System.Text.Json.JsonException) { }
                }
                return _bodyJson;
            }
        }
    }

    /// <summary>Reply helpers for handlers.</summary>
    public static class Reply
    {
        public static IResult Json(object value, int status = 200)
        {
            return Results.Json(value, Server.Json.Options, "application/json; charset=utf-8", status);
        }

        public static IResult Text(string text, string contentType = "text/plain; charset=utf-8", int status = 200)
        {
            return Results.Text(text, contentType, null, status);
        }

        /// <summary>A file from stubs/Server/files (404 when missing).</summary>
        public static IResult File(Store store, string fileName, string downloadName = null)
        {
            var path = store.FilePath(fileName);
            if (!System.IO.File.Exists(path)) return Json(new { Status = "ERROR", Description = "File not found: " + fileName }, 404);
            return Results.File(path, ContentTypeOf(fileName), downloadName);
        }

        public static string ContentTypeOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".txt": return "text/plain";
                case ".html": return "text/html";
                case ".json": return "application/json";
                default: return "application/octet-stream";
            }
        }
    }
}
