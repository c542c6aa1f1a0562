// Stand-in for the back end: the product-details routes (details, edits, comments, sub-products), answered from and written to the
// store's "products", "comments" and "documents": installation details for internal (myIB Installation.svc) and
// external (servis-sites installation/...) users, a user's privileges per site, the svc dictionaries (statuses,
// payment types), the edits of status, manufacturing date, customer tag, description and coordinates, comments,
// adding a child installation, technical details and the external product documents. (Sub-installations and the
// internal attachment lists are SiteRoutes'.)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class ProductRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // ProductDetailsInternalOutput (ProductService.GetProductDetailsInternal).
            store.Route("myib-route", "/Installation.svc/details/{id}", call =>
            {
                var product = Visible(call, call["id"]);
                if (product == null)
                    return new JsonObject { ["Code"] = "1", ["StatusText"] = "ERROR", ["Description"] = "Installation " + call["id"] + " not found", ["Item"] = null };
                return new JsonObject { ["Code"] = "2", ["StatusText"] = "OK", ["Description"] = "", ["Item"] = InternalDetails(call, product) };
            });

            // ProductDetailsOutput (ProductService.GetProductDetails): url=installation/#{email}/<id>.
            store.Route("servis-sites", "installation/{email}/{id}", call =>
            {
                var product = Visible(call, call["id"]);
                var items = new JsonArray();
                if (product != null) items.Add(ExternalDetails(call.Store, product));
                return new JsonObject { ["Status"] = "OK", ["StatusText"] = "OK", ["Description"] = "", ["Total"] = items.Count, ["Items"] = items };
            });

            // UserPrivilegesForSiteOutput (SiteService.GetUserPrivilegesForSite): url=/?siteId=<id>.
            store.Route("servis/User/UserPrivilegesForSite", null, call =>
            {
                var names = call.Store.Dictionary("privileges").Objects().ToList();
                var items = new JsonArray();
                foreach (var code in Privileges(call.User, call["siteId"]))
                {
                    var name = names.FirstOrDefault(x => x.Str("PrivilegeCode") == code)?.Str("PrivilegeName") ?? code;
                    items.Add(new JsonObject { ["PrivilegeCode"] = code, ["PrivilegeName"] = name });
                }
                return new JsonObject { ["Items"] = items };
            });

            // DictionaryOutput (DictionaryService.GetDictionary): url=/?dictionaryType=INSTALL_STATUS|PAYMENT; Code 2 = OK.
            store.Route("servis-dictionaries-svc-dictionary", null, call =>
            {
                string name;
                switch ((call["dictionaryType"] ?? "").ToUpperInvariant())
                {
                    case "INSTALL_STATUS": name = "installationStatuses"; break;
                    case "PAYMENT": name = "paymentTypes"; break;
                    default: return new JsonObject { ["Code"] = 1, ["Description"] = "Unknown dictionary " + call["dictionaryType"], ["Items"] = new JsonArray() };
                }
                var items = new JsonArray();
                foreach (var item in call.Store.Dictionary(name).Objects())
                    items.Add(new JsonObject { ["Key"] = item.Str("Key"), ["Value"] = item.Str("Value") });
                return new JsonObject { ["Code"] = 2, ["Description"] = "", ["Items"] = items };
            });

            // ChangeProdDetailInternalOutput: the status code must be one of the statuses dictionary.
            store.Route("myib-route", "/Installation.svc/change/status/{id}/{code}", call =>
                Change(call, product =>
                {
                    if (!call.Store.Dictionary("installationStatuses").Objects().Any(x => x.Str("Key") == call["code"]))
                        return "Unknown installation status " + call["code"];
                    product["Status"] = call["code"];
                    return null;
                }));

            store.Route("myib-route", "/Installation.svc/change/manufacturing-date/{id}", call =>
                Change(call, product =>
                {
                    var date = call["manufacturingDate"];
                    if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                        return "Invalid manufacturing date " + date;
                    product["ManufacturingDate"] = date;
                    return null;
                }));

            store.Route("myib-route", "/Installation.svc/change/customer-tag/{id}", call =>
                Change(call, product =>
                {
                    product["CustomerTag"] = call["customerTag"] ?? "";
                    return null;
                }));

            store.Route("myib-route", "/Installation.svc/change/description/{id}", call =>
                Change(call, product =>
                {
                    product["Description"] = call["description"] ?? "";
                    return null;
                }));

            // Base Response: the path holds longitude before latitude.
            store.Route("myib-route", "/Installation.svc/change/horizontal-coordinates/{id}/{longitude}/{latitude}", call =>
            {
                var product = Visible(call, call["id"]);
                if (product == null) return Answer("1", "Installation " + call["id"] + " not found");
                if (!double.TryParse(call["latitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude) || Math.Abs(latitude) > 90
                    || !double.TryParse(call["longitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude) || Math.Abs(longitude) > 180)
                    return Answer("1", "Invalid coordinates " + call["latitude"] + ", " + call["longitude"]);
                product["Latitude"] = latitude;
                product["Longitude"] = longitude;
                return Answer("2", "");
            });

            store.Route("myib-route", "/Installation.svc/remove/horizontal-coordinates/{id}", call =>
            {
                var product = Visible(call, call["id"]);
                if (product == null) return Answer("1", "Installation " + call["id"] + " not found");
                product["Latitude"] = null;
                product["Longitude"] = null;
                return Answer("2", "");
            });

            // CommentsInternalOutput, newest first.
            store.Route("myib-route", "/Installation.svc/comments/{id}", call =>
            {
                if (Visible(call, call["id"]) == null)
                    return new JsonObject { ["Code"] = "1", ["Status"] = "ERROR", ["StatusText"] = "ERROR", ["Description"] = "Installation " + call["id"] + " not found", ["Items"] = null };
                var items = new JsonArray();
                foreach (var comment in call.Store.Section("comments").Objects()
                             .Where(x => x.Str("InstallationId") == call["id"])
                             .OrderByDescending(x => x.Str("CreateDate")).ThenByDescending(x => long.TryParse(x.Str("Id"), out var n) ? n : 0))
                {
                    items.Add(new JsonObject
                    {
                        ["Creator"] = FullName(call.Store, comment.Str("CreatorEmail")),
                        ["CreatorEmail"] = comment.Str("CreatorEmail"),
                        ["CreateDate"] = comment.Str("CreateDate"),
                        ["UpdateDate"] = comment.Str("UpdateDate"),
                        ["Description"] = comment.Str("Description"),
                    });
                }
                return new JsonObject { ["Code"] = "2", ["Status"] = "OK", ["StatusText"] = "OK", ["Description"] = "", ["Items"] = items };
            });

            // AddCommentInternalOutput. The app escapes the comment before form-encoding it, so it is unescaped once more.
            store.Route("myib-route", "/Installation.svc/add/comment/{id}", call =>
            {
                if (Visible(call, call["id"]) == null) return Status("1", "Installation " + call["id"] + " not found");
                var text = Uri.UnescapeDataString(call.Form?["comment"].ToString() ?? "");
                if (string.IsNullOrWhiteSpace(text)) return Status("1", "Comment is empty");
                var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                call.Store.Section("comments").Add(new JsonObject
                {
                    ["Id"] = call.Store.NextId("comments", "Id"),
                    ["InstallationId"] = call["id"],
                    ["CreatorEmail"] = call.Email,
                    ["CreateDate"] = today,
                    ["UpdateDate"] = today,
                    ["Description"] = text,
                });
                return Status("2", "");
            });

            // AddInstallationInternalOutput: a new installation under an installation, a location or a site.
            store.Route("myib-route", "/Installation.svc/add/{id}", call => AddInstallation(call));

            // TechnicalDetailsOutput (ProductService.GetTechnicalDetails): url=/?installationId=<id>.
            store.Route("servis/Installation/getTechnicalDetails", null, call =>
            {
                var product = Visible(call, call["installationId"]);
                if (product == null)
                    return new JsonObject { ["Status"] = 2, ["StatusText"] = "ERROR", ["Description"] = "Installation " + call["installationId"] + " not found", ["Items"] = null };
                var items = new JsonArray();
                foreach (var detail in product["TechnicalDetails"].Objects())
                {
                    var item = detail.Copy();
                    item["ProductGroup"] = product.Str("ProductGroup");
                    items.Add(item);
                }
                return new JsonObject { ["Status"] = 0, ["StatusText"] = "OK", ["Description"] = "", ["Total"] = items.Count, ["Page"] = 1, ["Items"] = items };
            });

            // DocumentOutput (ProductService.GetDocumentsPerProduct): url=productInformation/#{email}/<id>.
            store.Route("servis-sites", "productInformation/{email}/{id}", call =>
            {
                var product = Visible(call, call["id"]);
                var items = new JsonArray();
                if (product != null)
                {
                    foreach (var document in SiteRoutes.Documents(call, "Installation", call["id"]))
                    {
                        items.Add(new JsonObject
                        {
                            ["SiteId"] = product.Str("SiteId"),
                            ["Id"] = document.Str("Id"),
                            ["Name"] = document.Str("Name"),
                            ["Size"] = SiteRoutes.SizeOf(call.Store, document),
                            ["FileCategory"] = document.Str("FileCategory"),
                            ["FileCreationDate"] = document.Str("CreationDate"),
                            ["FileUpdateDate"] = document.Str("UpdateDate"),
                        });
                    }
                }
                return new JsonObject { ["Status"] = "OK", ["StatusText"] = "OK", ["Description"] = "", ["Total"] = items.Count, ["Items"] = items };
            });
        }

        /// <summary>The product if the caller may see it (SiteProductRoutes.MaySee), else null.</summary>
        internal static JsonObject Visible(RouteCall call, string installationId)
        {
            var product = call.Store.FindProduct(installationId);
            return product != null && SiteProductRoutes.MaySee(call, product) ? product : null;
        }

        /// <summary>The privilege codes of a user on a site ("*" holds an internal user's rights everywhere).</summary>
        internal static List<string> Privileges(JsonObject user, string siteId)
        {
            var all = user?["Privileges"] as JsonObject;
            if (all == null) return new List<string>();
            if (siteId != null && all[siteId] != null) return all[siteId].Strings();
            return all["*"].Strings();
        }

        private static JsonObject InternalDetails(RouteCall call, JsonObject product)
        {
            var store = call.Store;
            var site = store.FindSite(product.Str("SiteId"));
            var rights = Privileges(call.User, product.Str("SiteId"));
            return new JsonObject
            {
                ["InstallationId"] = product.Str("InstallationId"),
                ["TopInstallationId"] = product.Str("TopInstallationId"),
                ["ParentInstallationId"] = product.Str("ParentInstallationId"),
                ["IsTopLevel"] = string.IsNullOrEmpty(product.Str("ParentInstallationId")),
                ["ProductStructure"] = Json.Serialize(new[] { Structure(store, store.FindProduct(product.Str("TopInstallationId")) ?? product) }),
                ["Cid"] = product.Str("Cid"),
                ["ProductName"] = product.Str("ProductName"),
                ["TypeCode"] = product.Str("TypeCode"),
                ["CategoryCode"] = product.Str("CategoryCode"),
                ["CategoryName"] = store.DictionaryValue("categories", "Code", product.Str("CategoryCode"), "Name"),
                ["ProductGroup"] = product.Str("ProductGroup"),
                ["ProductGroupName"] = store.DictionaryValue("productGroups", "Code", product.Str("ProductGroup"), "Name"),
                ["SerialNumber"] = product.Str("SerialNumber"),
                ["Status"] = product.Str("Status"),
                ["StatusName"] = store.DictionaryValue("installationStatuses", "Key", product.Str("Status"), "Value"),
                ["Manufacturer"] = product.Str("Manufacturer"),
                ["DeliveryDate"] = product.Str("DeliveryDate"),
                ["ManufacturingDate"] = product.Str("ManufacturingDate"),
                ["Description"] = product.Str("Description"),
                ["CustomerTag"] = product.Str("CustomerTag"),
                ["SiteId"] = product.Str("SiteId"),
                ["CountryCode"] = site?.Str("CountryCode"),
                ["Latitude"] = product.Num("Latitude"),
                ["Longitude"] = product.Num("Longitude"),
                ["HasAttachmentsAccess"] = rights.Contains("VIEW_ATTACHMENTS"),
                ["HasAddRecommendedServiceAccess"] = rights.Contains("ADD_RS"),
                ["HasAddServiceEventAccess"] = rights.Contains("CREATE_SE"),
                ["EmailToCaseFlag"] = rights.Contains("EMAIL_TO_CASE"),
            };
        }

        private static JsonObject ExternalDetails(Store store, JsonObject product)
        {
            var site = store.FindSite(product.Str("SiteId"));
            return new JsonObject
            {
                ["ServisId"] = product.Str("InstallationId"),
                ["CID"] = product.Str("Cid"),
                ["ProductName"] = product.Str("ProductName"),
                ["Description"] = product.Str("Description"),
                ["TypeCode"] = product.Str("TypeCode"),
                ["CategoryCode"] = product.Str("CategoryCode"),
                ["ProductGroupName"] = store.DictionaryValue("productGroups", "Code", product.Str("ProductGroup"), "Name"),
                ["SerialNumber"] = product.Str("SerialNumber"),
                ["Status"] = store.DictionaryValue("installationStatuses", "Key", product.Str("Status"), "Value"),
                ["DRAVEVIOManufacturer"] = product.Str("Manufacturer"),
                ["DeliveryDate"] = product.Str("DeliveryDate"),
                ["CommisioningDate"] = product.Str("CommissioningDate"),
                ["SiteId"] = product.Str("SiteId"),
                ["SiteName"] = site?.Str("Name"),
                ["SiteZipCode"] = site?.Str("ZipCode"),
                ["CityName"] = site?.Str("City"),
                ["CountryName"] = site?.Str("Country"),
            };
        }

        /// <summary>One node of a product structure (the JSON string SubProductsListViewModel reads): id, type, label, children.</summary>
        private static object Structure(Store store, JsonObject product)
        {
            var id = product.Str("InstallationId");
            return new
            {
                id,
                type = "product",
                label = product.Str("Cid"),
                children = store.Section("products").Objects().Where(x => x.Str("ParentInstallationId") == id).Select(x => Structure(store, x)).ToList(),
            };
        }

        private static object AddInstallation(RouteCall call)
        {
            var store = call.Store;
            string siteId, locationId, parentId = null, topId = null;
            var parent = Visible(call, call["id"]);
            if (parent != null)
            {
                siteId = parent.Str("SiteId");
                locationId = parent.Str("LocationId");
                parentId = parent.Str("InstallationId");
                topId = parent.Str("TopInstallationId");
            }
            else if (store.Find("locations", "Id", call["id"]) is JsonObject location)
            {
                siteId = location.Str("SiteServisId");
                locationId = location.Str("Id");
            }
            else if (store.FindSite(call["id"]) is JsonObject site)
            {
                siteId = site.Str("ServisId");
                locationId = store.Section("locations").Objects().FirstOrDefault(x => x.Str("SiteServisId") == siteId && x.Str("ParentLocationId") == "0")?.Str("Id");
            }
            else
            {
                return Added(null, "ERROR", "Object " + call["id"] + " not found");
            }

            var cid = call.Form?["productCid"].ToString();
            var serial = call.Form?["serialNumber"].ToString();
            var catalogue = store.DictionaryEntry("productCatalogue", "Cid", cid);
            // Without a CID the product is named by a product group and one of its categories (NewProductInternal); a
            // pair that does not belong together fails as the database does, with no unit for the material.
            JsonObject category = null;
            if (catalogue == null && string.IsNullOrEmpty(cid))
            {
                category = store.DictionaryEntry("categories", "Code", call.Form?["categoryCode"].ToString());
                if (category == null || !Json.Same(category.Str("ProductGroup"), call.Form?["productGroup"].ToString()))
                    return Added(null, "ERROR", "ORA-01400: cannot insert NULL into (\"SERVIS\".\"MATERIALS\".\"MAT_DBU_UNIT\")");
            }
            else if (catalogue == null) return Added(null, "ERROR", "Unknown product CID " + cid);
            if (string.IsNullOrWhiteSpace(serial)) return Added(null, "ERROR", "Serial number is required");

            var id = store.NextId("products", "InstallationId");
            var status = call.Form?["status"].ToString();
            store.Section("products").Add(new JsonObject
            {
                ["InstallationId"] = id,
                ["SerialNumber"] = serial.Trim(),
                ["Cid"] = catalogue?.Str("Cid") ?? "",
                ["ProductName"] = catalogue?.Str("ProductName") ?? category.Str("Name"),
                ["TypeCode"] = catalogue?.Str("TypeCode") ?? "INST",
                ["CategoryCode"] = catalogue?.Str("CategoryCode") ?? category.Str("Code"),
                ["ProductGroup"] = catalogue?.Str("ProductGroup") ?? category.Str("ProductGroup"),
                ["Status"] = string.IsNullOrEmpty(status) ? "IS_UNK" : status,
                ["SiteId"] = siteId,
                ["LocationId"] = long.TryParse(locationId, out var l) ? JsonValue.Create(l) : null,
                ["Manufacturer"] = "",
                ["ManufacturingDate"] = call.Form?["manufacturingDate"].ToString() ?? "",
                ["DeliveryDate"] = "",
                ["CommissioningDate"] = call.Form?["commissionDate"].ToString() ?? "",
                ["WarrantyEndDate"] = "",
                ["Lifecycle"] = "ACT",
                ["ContractNumber"] = "",
                ["Description"] = call.Form?["description"].ToString() ?? "",
                ["CustomerTag"] = "",
                ["Latitude"] = Coordinate(call.Form?["latitude"].ToString()),
                ["Longitude"] = Coordinate(call.Form?["longitude"].ToString()),
                ["Altitude"] = null,
                ["ParentInstallationId"] = parentId,
                ["TopInstallationId"] = topId ?? id,
                ["TechnicalDetails"] = new JsonArray(),
            });
            return Added(id, "OK", "");
        }

        private static JsonObject Added(string id, string status, string description)
        {
            return new JsonObject
            {
                ["InstallationId"] = id, ["Status"] = status, ["StatusText"] = status, ["Code"] = status == "OK" ? "2" : "1",
                ["CodeText"] = status, ["Description"] = description,
            };
        }

        private static JsonNode Coordinate(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? JsonValue.Create(d) : null;
        }

        /// <summary>An edit of one installation: the change returns an error text or null; ChangeProdDetailInternalOutput.</summary>
        private static JsonObject Change(RouteCall call, Func<JsonObject, string> change)
        {
            var product = Visible(call, call["id"]);
            if (product == null) return Status("1", "Installation " + call["id"] + " not found");
            var error = change(product);
            return error == null ? Status("2", "") : Status("1", error);
        }

        private static JsonObject Status(string code, string description)
        {
            var ok = code == "2";
            return new JsonObject
            {
                ["Code"] = code, ["CodeText"] = ok ? "OK" : "ERROR", ["Status"] = ok ? "OK" : "ERROR",
                ["StatusText"] = ok ? "OK" : "ERROR", ["Description"] = description,
            };
        }

        private static JsonObject Answer(string code, string description)
        {
            return new JsonObject { ["Code"] = code, ["Description"] = description };
        }

        private static string FullName(Store store, string email)
        {
            var user = store.FindUser(email);
            if (user != null) return (user.Str("Name") + " " + user.Str("LastName")).Trim();
            return store.DictionaryValue("people", "Email", email, "FullName") ?? email;
        }
    }
}
