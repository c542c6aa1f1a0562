// Stand-in for the back end: the in-memory store. It is seeded from data.json at start; writes go to
// memory only. It also holds the sign-in state (AD access tokens, portal sessions) and the table of
// portal routes (see Route and InnerRoutes.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public sealed class Store
    {
        public static readonly TimeSpan SessionLifetime = TimeSpan.FromSeconds(3600);
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromSeconds(3600);

        private readonly Dictionary<string, Grant> _tokens = new Dictionary<string, Grant>();
        private Dictionary<string, Grant> _sessions = new Dictionary<string, Grant>();

        private readonly string _sessionsPath;

        public Store(string dataPath, string filesDirectory, string sessionsPath = null)
        {
            _sessionsPath = sessionsPath;
            if (sessionsPath != null && File.Exists(sessionsPath))
                _sessions = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, Grant>>(File.ReadAllText(sessionsPath));
            Data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
            FilesDirectory = Path.GetFullPath(filesDirectory);
            Routes = new InnerRoutes(this);
        }

        /// <summary>The whole data document. Lock Sync while reading or writing it outside store.Route handlers.</summary>
        public JsonObject Data { get; }

        /// <summary>Held by the dispatcher around every store.Route handler; take it in app.Map* handlers that touch Data.</summary>
        public object Sync { get; } = new object();

        /// <summary>Folder of the files named by "File" fields in data.json (stubs/Server/files).</summary>
        public string FilesDirectory { get; }

        public InnerRoutes Routes { get; }

        /// <summary>A top-level array of data.json, e.g. Section("sites"); created empty if missing.</summary>
        public JsonArray Section(string name)
        {
            if (Data[name] is JsonArray array) return array;
            array = new JsonArray();
            Data[name] = array;
            return array;
        }

        /// <summary>A list under "dictionaries", e.g. Dictionary("countries").</summary>
        public JsonArray Dictionary(string name)
        {
            var dictionaries = Data["dictionaries"] as JsonObject;
            if (dictionaries == null)
            {
                dictionaries = new JsonObject();
                Data["dictionaries"] = dictionaries;
            }
            if (dictionaries[name] is JsonArray array) return array;
            array = new JsonArray();
            dictionaries[name] = array;
            return array;
        }

        /// <summary>The entry of a list under "dictionaries" whose keyField equals key (case-insensitive), or null.</summary>
        public JsonObject DictionaryEntry(string name, string keyField, string key)
        {
            if (key == null) return null;
            return Dictionary(name).Objects().FirstOrDefault(x => Json.Same(x.Str(keyField), key));
        }

        /// <summary>A field of that entry, e.g. DictionaryValue("categories", "Code", code, "Name"); null when none.</summary>
        public string DictionaryValue(string name, string keyField, string key, string valueField) =>
            DictionaryEntry(name, keyField, key)?.Str(valueField);

        /// <summary>The first object in a section whose field equals value (case-insensitive), or null.</summary>
        public JsonObject Find(string section, string field, string value)
        {
            if (value == null) return null;
            return Section(section).Objects().FirstOrDefault(x => Json.Same(x.Str(field), value));
        }

        public JsonObject FindUser(string email) => Find("users", "Email", email);
        public JsonObject FindSite(string servisId) => Find("sites", "ServisId", servisId);
        public JsonObject FindProduct(string installationId) => Find("products", "InstallationId", installationId);

        /// <summary>A fresh numeric id for a section: one more than the largest numeric value of field.</summary>
        public string NextId(string section, string field)
        {
            long max = 0;
            foreach (var item in Section(section).Objects())
            {
                if (long.TryParse(item.Str(field), out var n) && n > max) max = n;
            }
            return (max + 1).ToString();
        }

        /// <summary>Full path of a file named in data.json.</summary>
        public string FilePath(string fileName) => Path.Combine(FilesDirectory, fileName);

        /// <summary>
        /// Registers a portal route handler; see InnerRoutes.Add. Example:
        /// store.Route("myib-route", "/Site.svc/details/{id}", call => ...).
        /// </summary>
        public void Route(string outer, string innerPattern, Func<RouteCall, object> handler, bool anonymous = false, string[] hosts = null)
        {
            Routes.Add(outer, innerPattern, handler, anonymous, hosts);
        }

        // ---- sign-in state ----

        /// <summary>An AD access token for the e-mail (the sign-in stand-in's token endpoint).</summary>
        public string IssueAccessToken(string email)
        {
            var token = NewId(32);
            lock (_tokens) _tokens[token] = new Grant(email, DateTime.UtcNow + TokenLifetime);
            return token;
        }

        /// <summary>The e-mail an AD access token was issued for, or null when unknown or expired.</summary>
        public string EmailForAccessToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            lock (_tokens) return _tokens.TryGetValue(token, out var g) && g.Expires > DateTime.UtcNow ? g.Email : null;
        }

        /// <summary>Opens a portal session (JSESSIONID) for a user of data.json.</summary>
        public string OpenSession(string email)
        {
            var id = NewId(16).ToUpperInvariant();
            lock (_sessions)
            {
                _sessions[id] = new Grant(email, DateTime.UtcNow + SessionLifetime);
                if (_sessionsPath != null) File.WriteAllText(_sessionsPath, System.Text.Json.JsonSerializer.Serialize(_sessions));
            }
            return id;
        }

        /// <summary>The user record of a live session, or null.</summary>
        public JsonObject UserForSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId)) return null;
            string email;
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(sessionId, out var g) || g.Expires <= DateTime.UtcNow) return null;
                email = g.Email;
            }
            lock (Sync) return FindUser(email);
        }

        /// <summary>
        /// The calling user: the session from "Cookie: JSESSIONID=..." or from "Authorization: Bearer &lt;JSESSIONID&gt;"
        /// (the app's RestService sends one of the two). Null without a live session.
        /// </summary>
        public JsonObject UserFor(HttpContext http) => UserForSession(SessionIdOf(http));

        public static string SessionIdOf(HttpContext http)
        {
            if (http.Request.Cookies.TryGetValue("JSESSIONID", out var cookie) && !string.IsNullOrEmpty(cookie)) return cookie;
            return BearerOf(http);
        }

        /// <summary>The credential of an "Authorization: Bearer x" header (scheme case-insensitive), or null.</summary>
        public static string BearerOf(HttpContext http)
        {
            string header = http.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header)) return null;
            var parts = header.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && Json.Same(parts[0], "Bearer") ? parts[1].Trim() : null;
        }

        private static string NewId(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public sealed class Grant
        {
            public Grant(string email, DateTime expires) { Email = email; Expires = expires; }
            public string Email { get; }
            public DateTime Expires { get; }
        }
    }
}
