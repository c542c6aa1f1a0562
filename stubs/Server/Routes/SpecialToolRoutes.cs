// Stand-in for the back end's special-tool routes: the QR code lookup (data.json "qrCodes", products and
// special tools alike), the documents API's list and files of a tool (data.json "specialToolDocuments",
// files in stubs/Server/files), and the defect and suggestion reports (kept in "specialToolReports").
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class SpecialToolRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // GET https://portal.example/stage/myIB/api/QrCode?data=<qr text> (Authorization: Bearer <JSESSIONID>)
            // -> QrCodeProductOutput; 404 for a code the store does not know.
            store.Route("stage/myIB/api/QrCode", null, call =>
            {
                var code = call.Store.Find("qrCodes", "Text", call["data"]?.Trim());
                if (code == null) return null;
                return new JsonObject
                {
                    ["SerialNumber"] = code.Str("SerialNumber"),
                    ["ProductionYear"] = code.Str("ProductionYear"),
                    ["Cid"] = code.Str("Cid"),
                    ["ModuleName"] = code.Str("ModuleName"),
                };
            }, hosts: new[] { Hosts.Portal });

            // POST <documents base>altavel1.1/Document.svc/getSpecialFiles, JSON { Category, Serial, Type }; the documents
            // API knows its callers by the Token and Email headers, not by a portal session. Documents of the tool's
            // category and type, either for every serial (Serial null) or for this one.
            foreach (var outer in new[] { "stage/altavel1.1/Document.svc/getSpecialFiles", "altavel1.1/Document.svc/getSpecialFiles" })
            {
                store.Route(outer, null, call =>
                {
                    if (!KnownCaller(call.Store, call.Http)) return Reply.Json(new { Status = "ERROR", Description = "Unknown caller" }, 401);
                    var tool = call.BodyJson;
                    if (tool == null) return Reply.Json(new { Status = "ERROR", Description = "Expected { Category, Serial, Type }" }, 400);
                    var documents = call.Store.Section("specialToolDocuments").Objects()
                        .Where(d => Json.Same(d.Str("Category"), tool.Str("Category")) && Json.Same(d.Str("Type"), tool.Str("Type"))
                                    && (d.Str("Serial") == null || Json.Same(d.Str("Serial"), tool.Str("Serial"))))
                        .Select(d => (JsonNode)DocumentOf(call.Store, d))
                        .ToArray();
                    return new JsonObject { ["Data"] = new JsonArray(documents) };
                }, anonymous: true, hosts: new[] { Hosts.Documents });
            }

            // GET https://documents.vendor.example/stage/altavel1.1/Document.svc/getDocument/SpecialTools/{FileId} (the
            // head's DownloadService, with the same kind of headers) -> the file.
            app.MapGet("/stage/altavel1.1/Document.svc/getDocument/SpecialTools/{fileId}", (HttpContext http, string fileId) =>
            {
                string file;
                lock (store.Sync)
                {
                    if (!KnownCaller(store, http)) return Reply.Json(new { Status = "ERROR", Description = "Unknown caller" }, 401);
                    file = store.Find("specialToolDocuments", "FileId", fileId)?.Str("File");
                }
                return file == null ? Results.NotFound() : Reply.File(store, file);
            }).RequireHost(Hosts.Documents);

            // POST https://portal.example/stage/myIB/api/SpecialTools/sendDefect | sendSuggestion (JSON DefectData /
            // SuggestionData, Authorization: Bearer <JSESSIONID>): stored with the calling user.
            store.Route("stage/myIB/api/SpecialTools/sendDefect", null, call => StoreReport(call, "Defect"), hosts: new[] { Hosts.Portal });
            store.Route("stage/myIB/api/SpecialTools/sendSuggestion", null, call => StoreReport(call, "Suggestion"), hosts: new[] { Hosts.Portal });
        }

        /// <summary>A documents API caller: a Token header and the Email header of a user of data.json.</summary>
        private static bool KnownCaller(Store store, HttpContext http)
        {
            string token = http.Request.Headers["Token"];
            string email = http.Request.Headers["Email"];
            return !string.IsNullOrEmpty(token) && store.FindUser(email) != null;
        }

        private static JsonObject DocumentOf(Store store, JsonObject document)
        {
            var name = document.Str("FileName");
            var path = store.FilePath(document.Str("File"));
            var info = new FileInfo(path);
            return new JsonObject
            {
                ["FileId"] = document.Str("FileId"),
                ["FileName"] = name,
                ["Title"] = Path.GetFileNameWithoutExtension(name),
                ["FileExtension"] = Path.GetExtension(name).TrimStart('.').ToUpperInvariant(),
                ["FileSize"] = info.Exists ? Math.Round(info.Length / 1048576.0, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                ["EditDate"] = info.Exists ? info.LastWriteTimeUtc.ToString("yyyy-MM-dd") : null,
            };
        }

        private static object StoreReport(RouteCall call, string kind)
        {
            if (!(call.BodyJson is JsonObject body) || !(body["SpecialTool"] is JsonObject))
                return Reply.Json(new { Status = "ERROR", Description = "Expected a report with its SpecialTool" }, 400);
            var report = body.Copy();
            report["Id"] = call.Store.NextId("specialToolReports", "Id");
            report["Kind"] = kind;
            report["ReportedBy"] = call.Email;
            report["Received"] = DateTime.UtcNow.ToString("o");
            call.Store.Section("specialToolReports").Add(report);
            return new JsonObject { ["Status"] = "OK", ["Id"] = report["Id"]?.DeepClone() };
        }
    }
}
