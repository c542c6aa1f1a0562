// Stand-in for the back end: the product-issue routes (reporting, known problems, issue details), answered from and
// written to the store's "issues", "products", "documents" and "qrCodes": the internal search by serial number,
// adding an issue (external servis-general Installations.svc and internal myIB InstallationIssue.svc), the issue
// list and details of an installation for both user kinds, and the known problems of a product's QR code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class IssueRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // SearchProductInternalOutput (ProductService.SearchProductBySerialInternal): products whose serial number
            // contains the text, for internal users.
            store.Route("myib-route", "/Installation.svc/search/serial/{serial}", call =>
            {
                if (!call.User.Bool("Internal"))
                    return new JsonObject { ["Status"] = 2, ["StatusText"] = "ERROR", ["Description"] = "Only internal users may search installations", ["Items"] = new JsonArray() };
                var serial = call["serial"]?.Trim() ?? "";
                var items = new JsonArray();
                foreach (var product in call.Store.Section("products").Objects()
                    .Where(p => serial.Length > 0 && (p.Str("SerialNumber") ?? "").IndexOf(serial, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    items.Add(SearchRow(call, product));
                }
                return new JsonObject
                {
                    ["Total"] = items.Count, ["Page"] = 1, ["Status"] = 0, ["StatusText"] = "OK", ["Description"] = "", ["CodeText"] = "OK",
                    ["Items"] = items,
                };
            });

            // AddIssueOutput: Code "2" with the new issue's id in Item; "1" = no right to set external visibility
            // (internal route); "0" = refused, with the reason in Description.
            store.Route("servis-general", "/Installations.svc/addIssue/{id}", call => AddIssue(call, false));
            store.Route("myib-route", "/InstallationIssue.svc/add/{id}", call => AddIssue(call, true));

            // IssueOutput: the issues of an installation, newest first.
            store.Route("servis-general", "/Installations.svc/listIssues/{id}", call => ListIssues(call));
            store.Route("myib-route", "/InstallationIssue.svc/issues/{id}", call => ListIssues(call));

            // IssueDetailsOutput: one issue with its messages.
            store.Route("servis-general", "/Installations.svc/issueDetails/{id}", call => IssueDetails(call));
            store.Route("myib-route", "/InstallationIssue.svc/details/{id}", call => IssueDetails(call));

            // CheckProductIssuesOutput (ProductService.CheckProductIssues): GET ...QrCode/problems?data=<qr text>. The API
            // knows the app by its Token header, not by a portal session. 404 for a code the store does not know.
            store.Route("stage/myIB/api/QrCode/problems", null, call =>
            {
                if (string.IsNullOrEmpty(call.Http.Request.Headers["Token"]))
                    return Reply.Json(new { Status = "ERROR", Description = "Missing Token" }, 401);
                var code = call.Store.Find("qrCodes", "Text", call["data"]?.Trim());
                if (code == null) return null;
                return new JsonObject
                {
                    ["Errors"] = code["Errors"]?.DeepClone() ?? new JsonArray(),
                    ["Warnings"] = code["Warnings"]?.DeepClone() ?? new JsonArray(),
                };
            }, anonymous: true, hosts: new[] { Hosts.Api });
        }

        private static object AddIssue(RouteCall call, bool internalRoute)
        {
            var product = ProductRoutes.Visible(call, call["id"]);
            if (product == null) return Failed("Installation " + call["id"] + " not found");

            // The app escapes the texts once before form-encoding them (the external route leaves qrCodeRaw as it is).
            var text = Uri.UnescapeDataString(call["issue"] ?? "").Trim();
            if (text.Length == 0) return Failed("The issue text is empty");
            var raw = call["qrCodeRaw"] ?? "";
            if (internalRoute) raw = Uri.UnescapeDataString(raw);

            var externallyVisible = Json.Same(call["isExternallyVisible"], "true");
            if (internalRoute && externallyVisible && !ProductRoutes.Privileges(call.User, product.Str("SiteId")).Contains("SET_EXTERNAL_VISIBILITY"))
            {
                return new JsonObject
                {
                    ["Code"] = "1", ["Description"] = "You do not have the right to set external visibility", ["Item"] = 0,
                };
            }

            var id = call.Store.NextId("issues", "Id");
            call.Store.Section("issues").Add(new JsonObject
            {
                ["Id"] = id,
                ["InstallationId"] = product.Str("InstallationId"),
                ["Issue"] = text,
                ["Date"] = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["UserEmail"] = call.Email,
                ["IsForCase"] = Json.Same(call["isForCase"], "true"),
                ["IsExternallyVisible"] = externallyVisible,
                ["QrCodeRaw"] = raw,
                ["QrCodeErrors"] = JsonList(call["qrCodeErrors"]),
                ["QrCodeWarnings"] = JsonList(call["qrCodeWarnings"]),
                ["Messages"] = new JsonArray(),
            });
            return new JsonObject { ["Code"] = "2", ["Description"] = "", ["Item"] = int.Parse(id, CultureInfo.InvariantCulture) };
        }

        private static object ListIssues(RouteCall call)
        {
            var product = ProductRoutes.Visible(call, call["id"]);
            if (product == null) return new JsonObject { ["Code"] = "1", ["Description"] = "Installation " + call["id"] + " not found", ["Items"] = new JsonArray() };
            var items = new JsonArray();
            foreach (var issue in call.Store.Section("issues").Objects()
                .Where(x => Json.Same(x.Str("InstallationId"), product.Str("InstallationId")) && MaySee(call, x))
                .OrderByDescending(x => x.Str("Date"), StringComparer.Ordinal)
                .ThenByDescending(x => long.TryParse(x.Str("Id"), out var n) ? n : 0))
            {
                items.Add(Item(call, issue));
            }
            return new JsonObject { ["Code"] = "2", ["Description"] = "", ["Items"] = items };
        }

        private static object IssueDetails(RouteCall call)
        {
            var issue = call.Store.Find("issues", "Id", call["id"]);
            if (issue == null || ProductRoutes.Visible(call, issue.Str("InstallationId")) == null || !MaySee(call, issue))
                return new JsonObject { ["Code"] = "1", ["Description"] = "Issue " + call["id"] + " not found" };
            var messages = new JsonArray();
            foreach (var message in issue["Messages"].Objects())
            {
                messages.Add(new JsonObject
                {
                    ["Message"] = message.Str("Message"),
                    ["Type"] = message.Str("Type"),
                    ["Date"] = message.Str("Date"),
                    ["Author"] = message.Str("Author"),
                });
            }
            return new JsonObject { ["Code"] = "2", ["Description"] = "", ["Details"] = Item(call, issue), ["Messages"] = messages };
        }

        /// <summary>IssueOutput.IssueItem / IssueDetailsOutput.InstallationIssueDetails (all strings).</summary>
        private static JsonObject Item(RouteCall call, JsonObject issue)
        {
            var user = call.Store.FindUser(issue.Str("UserEmail"));
            var first = user?.Str("Name") ?? "";
            var last = user?.Str("LastName") ?? "";
            return new JsonObject
            {
                ["Id"] = issue.Str("Id"),
                ["Issue"] = issue.Str("Issue"),
                ["Date"] = issue.Str("Date"),
                ["UserEmail"] = issue.Str("UserEmail"),
                ["UserFirstName"] = first,
                ["UserLastName"] = last,
                ["UserFullName"] = user == null ? issue.Str("UserEmail") : (first + " " + last).Trim(),
                ["AttachmentsCount"] = SiteRoutes.Documents(call, "InstallationIssue", issue.Str("Id")).Count().ToString(CultureInfo.InvariantCulture),
                ["MessagesCount"] = issue["Messages"].Objects().Count().ToString(CultureInfo.InvariantCulture),
                ["IsForCase"] = issue.Bool("IsForCase") ? "true" : "false",
                ["IsExternallyVisible"] = issue.Bool("IsExternallyVisible") ? "true" : "false",
            };
        }

        /// <summary>SearchProductInternalOutput.SearchProductInternal of a product.</summary>
        private static JsonObject SearchRow(RouteCall call, JsonObject product)
        {
            var store = call.Store;
            var site = store.FindSite(product.Str("SiteId"));
            var rights = ProductRoutes.Privileges(call.User, product.Str("SiteId"));
            return new JsonObject
            {
                ["TypeCode"] = product.Str("TypeCode"),
                ["InstallationId"] = product.Str("InstallationId"),
                ["SiteId"] = product.Str("SiteId"),
                ["SiteName"] = site?.Str("Name"),
                ["SiteAddress"] = site == null ? null : site.Str("Address") + ", " + site.Str("ZipCode") + " " + site.Str("City"),
                ["IsFactoryContainer"] = false,
                ["SerialNumber"] = product.Str("SerialNumber"),
                ["Status"] = store.DictionaryValue("installationStatuses", "Key", product.Str("Status"), "Value"),
                ["Quantity"] = "1",
                ["Description"] = product.Str("Description"),
                ["Key"] = product.Str("InstallationId"),
                ["CountryCode"] = site?.Str("CountryCode"),
                ["CategoryCode"] = product.Str("CategoryCode"),
                ["CategoryName"] = store.DictionaryValue("categories", "Code", product.Str("CategoryCode"), "Name"),
                ["Cid"] = product.Str("Cid"),
                ["ProductName"] = product.Str("ProductName"),
                ["ProductGroup"] = product.Str("ProductGroup"),
                ["ProductGroupName"] = store.DictionaryValue("productGroups", "Code", product.Str("ProductGroup"), "Name"),
                ["CustomerTag"] = product.Str("CustomerTag"),
                ["GlobalId"] = product.Str("InstallationId"),
                ["HasDetailsAccess"] = "true",
                ["HasAttachmentsAccess"] = rights.Contains("VIEW_ATTACHMENTS") ? "true" : "false",
                ["DeliveryDate"] = product.Str("DeliveryDate"),
                ["ManufacturingDate"] = product.Str("ManufacturingDate"),
                ["Manufacturer"] = product.Str("Manufacturer"),
                ["Attachment"] = null,
                ["Lifecycle"] = product.Str("Lifecycle"),
                ["EmailToCaseFlag"] = rights.Contains("EMAIL_TO_CASE") ? "true" : "false",
            };
        }

        /// <summary>Internal users see every issue; external users the externally visible ones and their own.</summary>
        private static bool MaySee(RouteCall call, JsonObject issue)
        {
            return call.User.Bool("Internal") || issue.Bool("IsExternallyVisible") || Json.Same(issue.Str("UserEmail"), call.Email);
        }

        /// <summary>A JSON array of strings sent as form text ("" = none).</summary>
        private static JsonArray JsonList(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JsonArray();
            try
            {
                return JsonNode.Parse(text) as JsonArray ?? new JsonArray();
            }
            catch (System.Text.Json.JsonException)
            {
                return new JsonArray();
            }
        }

        private static JsonObject Failed(string description)
        {
            return new JsonObject { ["Code"] = "0", ["Description"] = description, ["Item"] = 0 };
        }
    }
}
