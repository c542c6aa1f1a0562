// Stand-in for the back end: the routes of registering a new product (also from a QR code), answered from and written to the
// store: the search in the factory catalogue by serial ("factorySerials" and the installed "products"), the categories
// allowed for registration, an external registration on an approved site and one together with a pending site (stored
// in "productRegistrations", "siteRegistrations", "sites" and "products"), and the internal dictionaries (product
// groups, categories, CID lookup) and the registration of an installation on a site. Each registered product is a
// "products" record of its site, so the site lists it. (The QR code lookup is SpecialToolRoutes', the internal add on a
// site ProductRoutes'.)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class NewProductRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // SearchProductInFCBySerialNumberOutput (ProductService.SearchProductBySerialNumber): every product of the
            // factory records and of the installed base with this serial (one serial may name products of several
            // product lines); ManufacturingDate is the year.
            store.Route("product-register-search", null, call =>
            {
                var text = (call["servis"] ?? "").Trim();
                if (text.Length == 0)
                    return new { Code = 1, StatusText = "ERROR", Status = 2, Description = "Serial number is required", CodeText = "NO_SERIAL", Items = new object[0] };
                var items = new List<JsonObject>();
                foreach (var product in call.Store.Section("products").Objects().Where(x => Json.Same(x.Str("SerialNumber"), text)))
                {
                    items.Add(Hit(call, product.Str("SerialNumber"), product.Str("Cid"), product.Str("ManufacturingDate"),
                        product.Str("InstallationId"), CanSee(call.User, product) ? "Y" : "N"));
                }
                foreach (var serial in call.Store.Section("factorySerials").Objects().Where(x => Json.Same(x.Str("SerialNumber"), text)))
                {
                    if (items.Any(x => Json.Same(x.Str("SerialNumber"), serial.Str("SerialNumber")) && Json.Same(x.Str("Cid"), serial.Str("Cid"))))
                        continue;
                    items.Add(Hit(call, serial.Str("SerialNumber"), serial.Str("Cid"), serial.Str("ProductionYear"), "", "N"));
                }
                return new JsonObject
                {
                    ["Code"] = 0, ["StatusText"] = "OK", ["Status"] = 0, ["Description"] = "", ["CodeText"] = "",
                    ["Items"] = new JsonArray(items.ToArray()),
                };
            });

            // ProductCategoriesOutput (ProductService.GetAllowedCategories): the category names a product may be
            // registered with.
            store.Route("servis-allowed-categories", null, call => new JsonObject
            {
                ["Items"] = new JsonArray(call.Store.Dictionary("categories").Objects()
                    .Where(x => x.Bool("AllowedForRegistration"))
                    .Select(x => (JsonNode)new JsonObject { ["ProductType"] = x.Str("Name") }).ToArray()),
            });

            // RegisterProductOutput (ProductService.RegisterProduct): a registration on a site the server knows.
            store.Route("product-register-post", null, call =>
            {
                var site = call.Store.FindSite(call["siteId"]);
                if (site == null)
                    return Refused("Site " + call["siteId"] + " not found");
                var registration = Register(call, site, "");
                if (registration is string refusal)
                    return Refused(refusal);
                var stored = (JsonObject)registration;
                return new JsonObject
                {
                    ["RegistrationStatus"] = "PEN",
                    ["RegistrationID"] = int.Parse(stored.Str("RegistrationId")),
                    ["StatusText"] = "OK",
                    ["Status"] = 0,
                    ["CodeText"] = "REGISTERED",
                    ["Description"] = "Registration " + stored.Str("MreID") + " of product " + stored.Str("SerialNumber") + " on " + site.Str("Name") + " is waiting for approval",
                    ["Code"] = "2",
                };
            });

            // RegisterProductAndSiteOutput (ProductService.RegisterProductAndSite): sreId names a site already known
            // (pending or not); without it the site fields register a new pending site first.
            store.Route("servis-productregister-registerAsUnathorized", null, call =>
            {
                JsonObject site;
                if (!string.IsNullOrEmpty(call["sreId"]))
                {
                    site = call.Store.FindSite(call["sreId"]);
                    if (site == null)
                        return RefusedWithSite("Site " + call["sreId"] + " not found");
                }
                else
                {
                    var missing = new[] { "siteName", "siteAddress", "siteCity", "siteCountry" }.Where(x => string.IsNullOrWhiteSpace(call[x])).ToList();
                    if (missing.Count > 0)
                        return RefusedWithSite("Site data missing: " + string.Join(", ", missing));
                    if (string.IsNullOrWhiteSpace(call["serialNumber"]))
                        return RefusedWithSite("Serial number is required");
                    site = RegisterSite(call);
                }

                var registration = Register(call, site, site.Str("SreID") ?? "");
                if (registration is string refusal)
                    return RefusedWithSite(refusal);
                var stored = (JsonObject)registration;
                return new JsonObject
                {
                    ["MatId"] = int.Parse(stored.Str("InstallationID")),
                    ["SiteId"] = int.Parse(site.Str("ServisId")),
                    ["RegistrationStatus"] = "PEN",
                    ["StatusText"] = "OK",
                    ["Status"] = "OK",
                    ["CodeText"] = "REGISTERED",
                    ["Description"] = "Registration " + stored.Str("MreID") + " of product " + stored.Str("SerialNumber") + " on " + site.Str("Name") + " is waiting for approval",
                    ["Code"] = "2",
                };
            });

            // ProductGroupsInternalOutput (ProductService.GetProductGroupsInternal).
            store.Route("myib-route", "/Dictionary.svc/product-groups", call => new JsonObject
            {
                ["StatusText"] = "OK", ["Status"] = "OK", ["Description"] = "", ["Code"] = "0", ["CodeText"] = "",
                ["Items"] = new JsonArray(call.Store.Dictionary("productGroups").Objects()
                    .Select(x => (JsonNode)new JsonObject { ["Code"] = x.Str("Code"), ["Name"] = x.Str("Name") }).ToArray()),
            });

            // CategoriesInternalOutput (ProductService.GetCategoriesInternal): the categories of a product group, or
            // all of them when no group is named.
            store.Route("myib-route", "/Dictionary.svc/categories", call => Categories(call, null));
            store.Route("myib-route", "/Dictionary.svc/categories/{group}", call => Categories(call, call["group"]));

            // ProductLookupInternalOutput (ProductService.ProductLookupInternal): catalogue products whose CID or name
            // contains the keyword.
            store.Route("myib-route", "/Dictionary.svc/product-lookup/{keyword}", call =>
            {
                var keyword = (call["keyword"] ?? "").Trim();
                var items = call.Store.Dictionary("productCatalogue").Objects()
                    .Where(x => keyword.Length > 0 && (Contains(x.Str("Cid"), keyword) || Contains(x.Str("ProductName"), keyword)))
                    .Select(x =>
                    {
                        var group = call.Store.DictionaryValue("productGroups", "Code", x.Str("ProductGroup"), "Name") ?? "";
                        var category = call.Store.DictionaryValue("categories", "Code", x.Str("CategoryCode"), "Name") ?? "";
                        return (JsonNode)new JsonObject
                        {
                            ["Cid"] = x.Str("Cid"),
                            ["ProductName"] = x.Str("ProductName"),
                            ["CategoryName"] = category,
                            ["ProductGroupName"] = group,
                            ["Path"] = group + " / " + category,
                        };
                    }).ToArray();
                return new JsonObject
                {
                    ["StatusText"] = "OK", ["Status"] = "OK", ["Description"] = "", ["Code"] = "0", ["CodeText"] = "",
                    ["Items"] = new JsonArray(items),
                };
            });

            // RegisterInstallationOnSiteInternal: the installation becomes a registered product of the site; 404 when
            // either is unknown.
            store.Route("servis-smartsensor-site-registerinstallationonsite", "/", call =>
            {
                var product = call.Store.FindProduct(call["installationId"]);
                var site = call.Store.FindSite(call["siteId"]);
                if (product == null || site == null)
                    return null;
                product["SiteId"] = site.Str("ServisId");
                var registration = RegistrationOf(call, product, site, "", call["comment"]);
                registration["Status"] = "APR";
                registration["StatusName"] = "Approved";
                registration["HasAccessToInstallation"] = "Y";
                return new JsonObject
                {
                    ["Status"] = "OK", ["StatusText"] = "OK", ["Code"] = "0",
                    ["Description"] = "Installation " + product.Str("InstallationId") + " registered on " + site.Str("Name"),
                };
            });
        }

        private static JsonObject Hit(RouteCall call, string serial, string cid, string date, string installationId, string hasAccess)
        {
            var catalogue = call.Store.DictionaryEntry("productCatalogue", "Cid", cid);
            return new JsonObject
            {
                ["Cid"] = cid,
                ["HasAccess"] = hasAccess,
                ["InstallationId"] = installationId,
                ["ManufacturingDate"] = string.IsNullOrEmpty(date) ? "-" : date.Substring(0, Math.Min(4, date.Length)),
                ["ProductName"] = catalogue?.Str("ProductName") ?? "",
                ["ProductType"] = call.Store.DictionaryValue("categories", "Code", catalogue?.Str("CategoryCode"), "Name") ?? "",
                ["SerialNumber"] = serial,
            };
        }

        private static bool CanSee(JsonObject user, JsonObject product)
        {
            return user.Bool("Internal") || user["Products"].Strings().Contains(product.Str("InstallationId"));
        }

        /// <summary>
        /// The product of an external registration (a CID of the catalogue, or only a category allowed for
        /// registration) as a new installation of the site, with its pending registration. A string is the refusal.
        /// </summary>
        private static object Register(RouteCall call, JsonObject site, string sreId)
        {
            var serial = (call["serialNumber"] ?? "").Trim();
            if (serial.Length == 0)
                return "Serial number is required";
            var year = call["manufacturingDate"];
            if (!int.TryParse(year, out var y) || y < 1000 || y > DateTime.Now.Year)
                return "Production year " + year + " is invalid";

            var cid = call["cid"];
            JsonObject catalogue = null;
            JsonObject category;
            if (!string.IsNullOrEmpty(cid))
            {
                catalogue = call.Store.DictionaryEntry("productCatalogue", "Cid", cid);
                if (catalogue == null)
                    return "Unknown product CID " + cid;
                category = call.Store.DictionaryEntry("categories", "Code", catalogue.Str("CategoryCode"));
            }
            else
            {
                // External users name the category, internal users send its code.
                category = call.Store.Dictionary("categories").Objects()
                    .FirstOrDefault(x => (Json.Same(x.Str("Name"), call["category"]) || Json.Same(x.Str("Code"), call["category"])) && x.Bool("AllowedForRegistration"));
                if (category == null)
                    return "Category " + call["category"] + " cannot be registered";
            }

            var cidStored = catalogue?.Str("Cid") ?? "";
            if (call.Store.Section("products").Objects().Any(x => Json.Same(x.Str("SerialNumber"), serial) && Json.Same(x.Str("Cid"), cidStored)
                                                                && x.Str("SiteId") == site.Str("ServisId")))
                return "Product " + serial + " is already registered on " + site.Str("Name");

            var product = NewProduct(call.Store, site, serial, cidStored, catalogue?.Str("ProductName") ?? category.Str("Name"),
                category.Str("Code"), category.Str("ProductGroup"), year, call["Comment"], "IS_UNK");
            if (!call.User.Bool("Internal"))
            {
                var products = call.User["Products"] as JsonArray;
                if (products == null)
                    call.User["Products"] = products = new JsonArray();
                products.Add(product.Str("InstallationId"));
            }
            return RegistrationOf(call, product, site, sreId, call["Comment"]);
        }

        private static JsonObject RegistrationOf(RouteCall call, JsonObject product, JsonObject site, string sreId, string comment)
        {
            var id = call.Store.NextId("productRegistrations", "RegistrationId");
            var category = call.Store.DictionaryEntry("categories", "Code", product.Str("CategoryCode"));
            var registration = new JsonObject
            {
                ["RegistrationId"] = int.Parse(id),
                ["MreID"] = "MRE-" + id.PadLeft(6, '0'),
                ["SreID"] = sreId,
                ["InstallationID"] = product.Str("InstallationId"),
                ["SiteID"] = site.Str("ServisId"),
                ["SerialNumber"] = product.Str("SerialNumber"),
                ["CID"] = product.Str("Cid"),
                ["Category"] = category?.Str("Name") ?? "",
                ["CustomerTag"] = "",
                ["Comment"] = comment ?? "",
                ["ManufacturingDate"] = product.Str("ManufacturingDate"),
                ["Status"] = "PEN",
                ["StatusName"] = "Pending",
                ["RegistrationDate"] = Today(),
                ["LastUpdate"] = Today(),
                ["UserName"] = call.Email,
                ["HasAccessToInstallation"] = "N",
            };
            call.Store.Section("productRegistrations").Add(registration);
            return registration;
        }

        /// <summary>
        /// A pending site made from the registration's site fields, with its site registration; the external
        /// user who registered it sees it among their sites.
        /// </summary>
        private static JsonObject RegisterSite(RouteCall call)
        {
            var store = call.Store;
            var servisId = store.NextId("sites", "ServisId");
            var registrationId = store.NextId("siteRegistrations", "RegistrationId");
            var sreId = "SRE-" + registrationId.PadLeft(6, '0');
            var country = store.Dictionary("countries").Objects().FirstOrDefault(x => Json.Same(x.Str("CountryName"), call["siteCountry"]));
            var site = new JsonObject
            {
                ["ServisId"] = servisId,
                ["NodeId"] = "",
                ["Name"] = call["siteName"].Trim(),
                ["Address"] = call["siteAddress"].Trim(),
                ["City"] = call["siteCity"].Trim(),
                ["CityLocalName"] = call["siteCity"].Trim(),
                ["Region"] = call["siteRegion"] ?? "",
                ["ZipCode"] = call["siteZipCode"] ?? "",
                ["Country"] = call["siteCountry"].Trim(),
                ["CountryCode"] = country?.Str("CountryCode") ?? "",
                ["Latitude"] = Coordinate(call["siteLatitude"]),
                ["Longitude"] = Coordinate(call["siteLongitude"]),
                ["SiteType"] = "",
                ["Description"] = "",
                ["OperatorName"] = "", ["OperatorAddress"] = "", ["OperatorGuid"] = "", ["OperatorHeadquarterGuid"] = "",
                ["OwnerName"] = "", ["OwnerAddress"] = "", ["OwnerGuid"] = "", ["OwnerHeadquarterGuid"] = "",
                ["IsApproved"] = false,
                ["Status"] = "PEN",
                ["SreID"] = sreId,
                ["Contacts"] = new JsonArray(),
                ["Agreements"] = new JsonArray(),
            };
            store.Section("sites").Add(site);
            store.Section("siteRegistrations").Add(new JsonObject
            {
                ["RegistrationId"] = int.Parse(registrationId),
                ["SreID"] = sreId,
                ["SiteId"] = servisId,
                ["SiteName"] = site.Str("Name"),
                ["SiteType"] = "",
                ["Country"] = site.Str("Country"),
                ["CountryCode"] = site.Str("CountryCode"),
                ["Region"] = site.Str("Region"),
                ["City"] = site.Str("City"),
                ["Address"] = site.Str("Address"),
                ["ZipCode"] = site.Str("ZipCode"),
                ["Latitude"] = site["Latitude"]?.DeepClone(),
                ["Longitude"] = site["Longitude"]?.DeepClone(),
                ["OperatorName"] = "",
                ["OwnerName"] = "",
                ["Comment"] = "",
                ["CustomerName"] = call.User.Str("Company") ?? "",
                ["UserName"] = call.Email,
                ["Status"] = "PEN",
                ["StatusDate"] = Today(),
            });
            if (!call.User.Bool("Internal"))
            {
                var sites = call.User["Sites"] as JsonArray;
                if (sites == null)
                    call.User["Sites"] = sites = new JsonArray();
                sites.Add(servisId);
            }
            return site;
        }

        /// <summary>A new installation of the site, shaped like the seed products.</summary>
        private static JsonObject NewProduct(Store store, JsonObject site, string serial, string cid, string name, string categoryCode,
            string groupCode, string manufacturingDate, string description, string status)
        {
            var id = store.NextId("products", "InstallationId");
            // The app sends a production year; the store keeps dates as yyyy-MM-dd.
            var date = manufacturingDate ?? "";
            if (date.Length == 4 && int.TryParse(date, out _))
                date += "-01-01";
            var product = new JsonObject
            {
                ["InstallationId"] = id,
                ["SerialNumber"] = serial,
                ["Cid"] = cid,
                ["ProductName"] = name,
                ["TypeCode"] = "INST",
                ["CategoryCode"] = categoryCode,
                ["ProductGroup"] = groupCode,
                ["Status"] = status,
                ["SiteId"] = site.Str("ServisId"),
                ["LocationId"] = null,
                ["Manufacturer"] = "",
                ["ManufacturingDate"] = date,
                ["DeliveryDate"] = "",
                ["CommissioningDate"] = "",
                ["WarrantyEndDate"] = "",
                ["Lifecycle"] = "ACT",
                ["ContractNumber"] = "",
                ["Description"] = description ?? "",
                ["CustomerTag"] = "",
                ["Latitude"] = null,
                ["Longitude"] = null,
                ["Altitude"] = null,
                ["ParentInstallationId"] = null,
                ["TopInstallationId"] = id,
                ["TechnicalDetails"] = new JsonArray(),
            };
            store.Section("products").Add(product);
            return product;
        }

        private static JsonObject Categories(RouteCall call, string group)
        {
            return new JsonObject
            {
                ["StatusText"] = "OK", ["Status"] = "OK", ["Description"] = "", ["Code"] = "0", ["CodeText"] = "",
                ["Items"] = new JsonArray(call.Store.Dictionary("categories").Objects()
                    .Where(x => string.IsNullOrEmpty(group) || Json.Same(x.Str("ProductGroup"), group))
                    .Select(x => (JsonNode)new JsonObject { ["Code"] = x.Str("Code"), ["Name"] = x.Str("Name") }).ToArray()),
            };
        }

        private static object Refused(string description) => new JsonObject
        {
            ["RegistrationStatus"] = "INV", ["RegistrationID"] = 0, ["StatusText"] = "ERROR", ["Status"] = 2,
            ["CodeText"] = "NOT_REGISTERED", ["Description"] = description, ["Code"] = "1",
        };

        private static object RefusedWithSite(string description) => new JsonObject
        {
            ["MatId"] = 0, ["SiteId"] = 0, ["RegistrationStatus"] = "INV", ["StatusText"] = "ERROR", ["Status"] = "ERROR",
            ["CodeText"] = "NOT_REGISTERED", ["Description"] = description, ["Code"] = "1",
        };

        private static bool Contains(string value, string text) =>
            value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        private static JsonNode Coordinate(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d != 0 ? JsonValue.Create(d) : null;

        private static string Today() => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
