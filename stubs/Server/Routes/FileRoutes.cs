// Stand-in for file downloads: the document library (terms of use, manuals, EULA) that the app opens
// by http:// and https:// URLs, served from data.json "libraryDocuments" and stubs/Server/files.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class FileRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // http://library.example/Download.aspx?DocumentID=...&LanguageCode=en&... (manuals, EULA)
            app.MapGet("/Download.aspx", (HttpContext http) =>
            {
                string id = http.Request.Query["DocumentID"];
                string file;
                lock (store.Sync) file = store.Find("libraryDocuments", "DocumentId", id)?.Str("File");
                return file == null ? Results.NotFound() : Reply.File(store, file);
            }).RequireHost(Hosts.Library);

            // https://library.example/public/<folder>/<name>.pdf (terms of use)
            app.MapGet("/public/{**rest}", (HttpContext http) =>
            {
                var path = Uri.UnescapeDataString(http.Request.Path.Value ?? "");
                string file;
                lock (store.Sync)
                {
                    file = store.Section("libraryDocuments").Objects()
                        .FirstOrDefault(d => d.Str("Path") != null && string.Equals(d.Str("Path"), path, StringComparison.Ordinal))?.Str("File");
                }
                return file == null ? Results.NotFound() : Reply.File(store, file);
            }).RequireHost(Hosts.Library);
        }
    }
}
