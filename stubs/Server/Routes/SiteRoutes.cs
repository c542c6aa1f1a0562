// Stand-in for the portal's site routes (SiteService, LocationsService, DocumentService, the site-types
// dictionary): the user's sites, nearby sites by distance, search, favourites, site details, dashboards and
// statistics counted from the store's products and services, the location tree, site attachments and file
// downloads, and site registrations. Everything is read from and written to data.json's sections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class SiteRoutes
    {
        // DocumentService.DocumentTypeInternal: the idType of servis-files-getAttachmentFile.
        private static readonly string[] OwnerTypes = { "Site", "ServiceContract", "Installation", "ServiceEvent", "Project", "RecommendedService", "InstallationIssue" };

        public static void Map(WebApplication app, Store store)
        {
            // ---- external user (portal routes) ----

            // SiteOutput: the sites the user belongs to.
            store.Route("sites-app", null, call => new
            {
                Status = "OK",
                Items = call.User["Sites"].Strings().Select(call.Store.FindSite).Where(s => s != null).Select(SiteItem).ToList(),
            });

            // SiteDetailsOutput: one site, with its contacts and agreements, for a user who may see it.
            store.Route("site-app", "/", call =>
            {
                var site = call.Store.FindSite(call["siteId"]);
                var items = new List<object>();
                if (site != null && MaySee(call.User, site))
                {
                    items.Add(new
                    {
                        ServisID = site.Str("ServisId"),
                        SiteName = site.Str("Name"),
                        SiteAddress = site.Str("Address"),
                        City = site.Str("City"),
                        Region = site.Str("Region"),
                        Country = site.Str("Country"),
                        CountryCode = site.Str("CountryCode"),
                        ZipCode = site.Str("ZipCode"),
                        Latitude = site.Str("Latitude"),
                        Longitude = site.Str("Longitude"),
                        OperatorName = site.Str("OperatorName"),
                        OperatorAdress = site.Str("OperatorAddress"),
                        OperatorGuid = site.Str("OperatorGuid"),
                        OperatorHeadquarterGuid = site.Str("OperatorHeadquarterGuid"),
                        OwnerName = site.Str("OwnerName"),
                        OwnerAdress = site.Str("OwnerAddress"),
                        OwnerGuid = site.Str("OwnerGuid"),
                        OwnerHeadquarterGuid = site.Str("OwnerHeadquarterGuid"),
                        Contacts = site["Contacts"].Objects().Select(c => new { Type = c.Str("Role"), Name = c.Str("Name"), Phone = c.Str("Phone"), Email = c.Str("Email") }).ToList(),
                        Agreements = site["Agreements"].Objects().Select(a => new
                        {
                            ContractNumber = a.Str("ContractNumber"),
                            Description = a.Str("Description"),
                            StandardNumber = a.Str("StandardNumber"),
                            StartDate = a.Str("StartDate"),
                            ExpirationDate = a.Str("ExpirationDate"),
                        }).ToList(),
                    });
                }
                return new { Status = "OK", Items = items };
            });

            // DocumentOutput: the site's own documents and those of its agreements.
            store.Route("site-attachments", "/", call =>
            {
                var site = call.Store.FindSite(call["siteId"]);
                if (site == null || !MaySee(call.User, site))
                    return new { Total = 0, Status = "OK", StatusText = "OK", Description = "", Items = new List<object>() };
                var contracts = site["Agreements"].Objects().Select(a => a.Str("ContractNumber")).ToList();
                var items = Documents(call)
                    .Where(d => (d.Str("OwnerType") == "Site" && d.Str("OwnerId") == site.Str("ServisId"))
                                || (d.Str("OwnerType") == "ServiceContract" && contracts.Contains(d.Str("OwnerId"))))
                    .Select(d => new
                    {
                        SiteId = site.Str("ServisId"),
                        Id = d.Str("Id"),
                        Name = d.Str("Name"),
                        Size = SizeOf(call.Store, d),
                        FileCategory = d.Str("FileCategory"),
                        FileCreationDate = d.Str("CreationDate"),
                        FileUpdateDate = d.Str("UpdateDate"),
                        Path = (string)null,
                    }).ToList();
                return new { Total = items.Count, Status = "OK", StatusText = "OK", Description = "", Items = items };
            });

            // LocationsOutput: the site's location tree from its root location down.
            store.Route("servis-locations", "{siteId}", call =>
            {
                var site = call.Store.FindSite(call["siteId"]);
                if (site == null || !MaySee(call.User, site))
                    return new { Status = "ERROR", StatusText = "Not found", Description = "No site " + call["siteId"], Total = 0 };
                var root = RootLocation(call.Store, site);
                if (root == null)
                    return new { Status = "OK", StatusText = "OK", Description = "", Total = 0 };
                return new { Status = "OK", StatusText = "OK", Description = "", Total = 1, Location = LocationTree(call.Store, root, 0) };
            });

            // Dashboards: counted from the products of the sites in the body (StatisticsInput).
            store.Route("servis/Dashboard/warrantyStatistics", null, call =>
            {
                var products = DashboardProducts(call);
                int months = Months(call);
                var today = DateTime.Today;
                int on = 0, expiring = 0, expired = 0, unknown = 0;
                foreach (var p in products)
                {
                    if (!TryDate(p.Str("WarrantyEndDate"), out var end)) unknown++;
                    else if (end < today) expired++;
                    else if (end <= today.AddMonths(months)) expiring++;
                    else on++;
                }
                return new
                {
                    InstallationsNumber = products.Count,
                    OnWarrantiesNumber = on,
                    ExpiringWarrantiesNumber = expiring,
                    ExpiredWarrantiesNumber = expired,
                    UnknownWarrantiesNumber = unknown,
                    MonthsToExpiration = months,
                };
            });

            store.Route("servis/Dashboard/lifecycles", null, call =>
            {
                var products = DashboardProducts(call);
                var lifecycles = call.Store.Dictionary("lifecycles").Objects()
                    .Select(l => new
                    {
                        LifecycleCode = l.Str("Key"),
                        LifecycleName = l.Str("Value"),
                        InstallationsNumber = products.Count(p => p.Str("Lifecycle") == l.Str("Key")).ToString(CultureInfo.InvariantCulture),
                        InstallationsChangingNumber = "0",
                    })
                    .Where(l => l.InstallationsNumber != "0").ToList();
                return new { Code = "2", CodeText = "OK", Description = "", Status = 0, StatusText = "OK", Lifecycles = lifecycles };
            });

            store.Route("servis/Dashboard/nextServices", null, call =>
            {
                var ids = DashboardProducts(call).Select(p => p.Str("InstallationId")).ToList();
                var services = call.Store.Section("recommendedServices").Objects()
                    .Where(r => ids.Contains(r.Str("InstallationId")) && (r.Str("Status") == "OPEN" || r.Str("Status") == "PLANNED"))
                    .Select(r => (Item: r, Date: TryDate(r.Str("PlannedDate"), out var d) ? d : (DateTime?)null)).ToList();
                int months = Months(call);
                return new
                {
                    Code = "2", CodeText = "OK", Description = "", Status = 0, StatusText = "OK", Months = months,
                    Services = Periods(DateTime.Today, months, 1, services),
                };
            });

            store.Route("servis/Dashboard/lastServices", null, call =>
            {
                var ids = DashboardProducts(call).Select(p => p.Str("InstallationId")).ToList();
                var events = call.Store.Section("serviceEvents").Objects()
                    .Where(e => ids.Contains(e.Str("InstallationId")))
                    .Select(e => (Item: e, Date: TryDate(e.Str("Date"), out var d) ? d : (DateTime?)null)).ToList();
                return new
                {
                    Code = "2", CodeText = "OK", Description = "", Status = 0, StatusText = "OK",
                    Services = Periods(DateTime.Today, Months(call), -1, events),
                };
            });

            store.Route("servis/Dashboard/contractStatistics", null, call =>
            {
                var products = DashboardProducts(call);
                var today = DateTime.Today;
                var running = SiteIds(call).Select(call.Store.FindSite).Where(s => s != null)
                    .SelectMany(s => s["Agreements"].Objects())
                    .Where(a => TryDate(a.Str("ExpirationDate"), out var end) && end >= today)
                    .Select(a => a.Str("ContractNumber")).ToList();
                return new
                {
                    Code = "2", CodeText = "OK", Description = "", Status = 0, StatusText = "OK",
                    InstallationsNumber = products.Count,
                    OnContractNumber = products.Count(p => running.Contains(p.Str("ContractNumber"))),
                };
            });

            // RegisteredSitesOutput: the user's site registrations.
            store.Route("servis-listOfRegisteredSites", null, call => new
            {
                Status = "OK",
                StatusText = "OK",
                Description = "",
                CodeText = "OK",
                Items = call.Store.Section("siteRegistrations").Objects()
                    .Where(r => Json.Same(r.Str("UserName"), call.Email))
                    .Select(r => new
                    {
                        Country = r.Str("Country"),
                        CustomerName = r.Str("CustomerName"),
                        SiteId = r.Str("SiteId"),
                        SiteName = r.Str("SiteName"),
                        SiteType = r.Str("SiteType"),
                        SreId = r.Str("SreID"),
                        Status = r.Str("Status"),
                        UserName = r.Str("UserName"),
                    }).ToList(),
            });

            // SitesTypesOutput: the industry usages a new site can have.
            store.Route("servis-sites-types", null, call => new
            {
                Code = "2",
                Description = "",
                Items = call.Store.Dictionary("siteTypes").Objects().Select(t => new { Value = t.Str("Value") }).ToList(),
            });

            // ---- internal user (myIB) ----

            // NearbySitesInternalOutput: sites within distance km of the point, nearest first, one page.
            store.Route("servis-smartsensor-site-nearbysites", "/", call =>
            {
                double lat = Number(call["latitude"]), lon = Number(call["longitude"]), distance = Number(call["distance"]);
                var near = call.Store.Section("sites").Objects()
                    .Select(s => (Site: s, Km: Km(lat, lon, s)))
                    .Where(x => x.Km <= distance)
                    .OrderBy(x => x.Km).ToList();
                int start = Math.Max(1, (int)Number(call["start_row"])), rows = (int)Number(call["rows"]);
                return new
                {
                    Total = near.Count,
                    Items = near.Skip(start - 1).Take(rows).Select(x => new
                    {
                        SiteName = x.Site.Str("Name"),
                        SiteAddress = x.Site.Str("Address"),
                        ServisID = x.Site.Str("ServisId"),
                        CountryCode = x.Site.Str("CountryCode"),
                        Country = x.Site.Str("Country"),
                        ZipCode = x.Site.Str("ZipCode"),
                        Latitude = x.Site.Str("Latitude"),
                        Longitude = x.Site.Str("Longitude"),
                        City = x.Site.Str("City"),
                        Region = x.Site.Str("Region"),
                        SiteType = x.Site.Str("SiteType"),
                        Distance = Math.Round(x.Km, 2),
                        IsApproved = x.Site.Bool("IsApproved"),
                    }).ToList(),
                };
            });

            // SearchSiteInternalOutput: sites whose name, ServisId, city or address holds the text; distance in metres.
            store.Route("myib-route", "/Site.svc/search", call =>
            {
                var text = call["text"] ?? "";
                double lat = Number(call["latitude"]), lon = Number(call["longitude"]);
                var items = call.Store.Section("sites").Objects()
                    .Where(s => new[] { "Name", "ServisId", "City", "Address" }.Any(f => (s.Str(f) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(s => (Site: s, Km: Km(lat, lon, s)))
                    .OrderBy(x => x.Km)
                    .Select(x => new
                    {
                        Name = x.Site.Str("Name"),
                        Address = x.Site.Str("Address"),
                        ServisID = x.Site.Str("ServisId"),
                        CountryCode = x.Site.Str("CountryCode"),
                        ZipCode = x.Site.Str("ZipCode"),
                        Latitude = x.Site.Str("Latitude"),
                        Longitude = x.Site.Str("Longitude"),
                        CityName = x.Site.Str("City"),
                        RegionName = x.Site.Str("Region"),
                        SiteType = x.Site.Str("SiteType"),
                        Distance = x.Km == double.MaxValue ? "0" : Math.Round(x.Km * 1000).ToString(CultureInfo.InvariantCulture),
                        IsApproved = x.Site.Bool("IsApproved"),
                    }).ToList();
                return new { Items = items };
            });

            // SiteDetailsInternalOutput.
            store.Route("myib-route", "/Site.svc/details/{siteId}", call =>
            {
                var site = call.Store.FindSite(call["siteId"]);
                if (site == null)
                    return new { Item = (object)null, Description = "No site " + call["siteId"] };
                return new
                {
                    Item = (object)new
                    {
                        ServisSiteId = site.Str("ServisId"),
                        Name = site.Str("Name"),
                        Address = site.Str("Address"),
                        CityName = site.Str("City"),
                        ZipCode = site.Str("ZipCode"),
                        Region = site.Str("Region"),
                        CountryCode = site.Str("CountryCode"),
                        CountryName = site.Str("Country"),
                        Latitude = site.Str("Latitude"),
                        Longitude = site.Str("Longitude"),
                        OperatorName = site.Str("OperatorName"),
                        OperatorAddress = site.Str("OperatorAddress"),
                        OperatorGuid = site.Str("OperatorGuid"),
                        OperatorHeadquaterGuid = site.Str("OperatorHeadquarterGuid"),
                        OwnerName = site.Str("OwnerName"),
                        OwnerAddress = site.Str("OwnerAddress"),
                        OwnerGuid = site.Str("OwnerGuid"),
                        OwnerHeadquaterGuid = site.Str("OwnerHeadquarterGuid"),
                    },
                    Description = "",
                };
            });

            // FavoritesSitesInternalOutput and the favourite toggles (Code "2" = done).
            store.Route("myib-route", "/Site.svc/favourites", call => new
            {
                Items = call.User["FavouriteSites"].Strings().Select(call.Store.FindSite).Where(s => s != null).Select(s => new
                {
                    ServisId = s.Str("ServisId"),
                    Name = s.Str("Name"),
                    CityLocalName = s.Str("CityLocalName"),
                    CityName = s.Str("City"),
                    CountryCode = s.Str("CountryCode"),
                    Address = s.Str("Address"),
                }).ToList(),
            });
            store.Route("myib-route", "/Site.svc/favourite/add/{id}", call => Favourite(call, "FavouriteSites", call.Store.FindSite(call["id"]) != null, true));
            store.Route("myib-route", "/Site.svc/favourite/delete/{id}", call => Favourite(call, "FavouriteSites", call.Store.FindSite(call["id"]) != null, false));

            // StatisticsSiteInternalOutput: categories, product groups and CIDs of the site's products, with counts.
            store.Route("myib-route", "/Site.svc/statistics/{siteId}", call =>
            {
                var products = call.Store.Section("products").Objects().Where(p => p.Str("SiteId") == call["siteId"]).ToList();
                return new
                {
                    Categories = Group(products, "CategoryCode", code => call.Store.DictionaryValue("categories", "Code", code, "Name")),
                    Pgs = Group(products, "ProductGroup", code => call.Store.DictionaryValue("productGroups", "Code", code, "Name")),
                    Products = Group(products, "Cid", cid => call.Store.DictionaryValue("productCatalogue", "Cid", cid, "ProductName")),
                };
            });

            // RegisterSiteInternalOutput: the registration is stored as pending (PEN) with a new, not yet approved site.
            store.Route("site-site-registration", "/", call =>
            {
                string name = call["name"], country = call["country"], city = call["city"], address = call["address"];
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(country) || string.IsNullOrWhiteSpace(city) || string.IsNullOrWhiteSpace(address))
                    return new { CodeText = "ERROR", RegistrationStatus = "", RegistrationID = "", Description = "Name, country, city and address are required." };
                var countryCode = call.Store.Dictionary("countries").Objects().FirstOrDefault(c => Json.Same(c.Str("CountryName"), country))?.Str("CountryCode");
                var servisId = call.Store.NextId("sites", "ServisId");
                var registrationId = call.Store.NextId("siteRegistrations", "RegistrationId");
                var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                call.Store.Section("sites").Add(new JsonObject
                {
                    ["ServisId"] = servisId, ["NodeId"] = "", ["Name"] = name, ["Address"] = address, ["City"] = city,
                    ["CityLocalName"] = city, ["Region"] = call["region"] ?? "", ["ZipCode"] = call["postalCode"] ?? "",
                    ["Country"] = country, ["CountryCode"] = countryCode ?? "", ["Latitude"] = Number(call["latitude"]),
                    ["Longitude"] = Number(call["longitude"]), ["SiteType"] = call["industryUsage"] ?? "",
                    ["Description"] = call["comment"] ?? "", ["OperatorName"] = call["operator"] ?? "", ["OperatorAddress"] = "",
                    ["OperatorGuid"] = "", ["OperatorHeadquarterGuid"] = "", ["OwnerName"] = call["owner"] ?? "", ["OwnerAddress"] = "",
                    ["OwnerGuid"] = "", ["OwnerHeadquarterGuid"] = "", ["IsApproved"] = false, ["Status"] = "PEN",
                    ["Contacts"] = new JsonArray(), ["Agreements"] = new JsonArray(),
                });
                call.Store.Section("siteRegistrations").Add(new JsonObject
                {
                    ["RegistrationId"] = long.Parse(registrationId, CultureInfo.InvariantCulture), ["SreID"] = "SRE-" + registrationId.PadLeft(6, '0'),
                    ["SiteId"] = servisId, ["SiteName"] = name, ["SiteType"] = call["industryUsage"] ?? "", ["Country"] = country,
                    ["CountryCode"] = countryCode ?? "", ["Region"] = call["region"] ?? "", ["City"] = city, ["Address"] = address,
                    ["ZipCode"] = call["postalCode"] ?? "", ["Latitude"] = Number(call["latitude"]), ["Longitude"] = Number(call["longitude"]),
                    ["OperatorName"] = call["operator"] ?? "", ["OwnerName"] = call["owner"] ?? "", ["Comment"] = call["comment"] ?? "",
                    ["CustomerName"] = call["operator"] ?? "", ["UserName"] = call.Email, ["Status"] = "PEN", ["StatusDate"] = today,
                });
                return new { CodeText = "OK", RegistrationStatus = "PEN", RegistrationID = registrationId, Description = "Site registration " + registrationId + " is waiting for approval." };
            });

            // SiteStatusesInternalOutput: the statuses of the user's registrations whose ids are in the body.
            store.Route("myib-site-registration-post-statuses", null, call =>
            {
                var ids = (call.BodyJson as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
                return new
                {
                    Code = "2",
                    Description = "",
                    Items = call.Store.Section("siteRegistrations").Objects()
                        .Where(r => ids.Contains(r.Str("RegistrationId")) && Json.Same(r.Str("UserName"), call.Email))
                        .Select(r => new { ID = (long)Number(r.Str("RegistrationId")), StatusDate = r.Str("StatusDate"), SiteId = r.Str("SiteId"), Status = r.Str("Status") })
                        .ToList(),
                };
            });

            // GetSublocationsOutput: the child locations of a location, or of a site's root location.
            store.Route("myib-route", "/Location.svc/sublocations/{id}/{start}/{rows}", call =>
            {
                var parent = ParentLocation(call.Store, call["id"]);
                var children = parent == null ? new List<JsonObject>() : call.Store.Section("locations").Objects()
                    .Where(l => l.Str("ParentLocationId") == parent.Str("Id")).ToList();
                int start = Math.Max(1, (int)Number(call["start"])), rows = (int)Number(call["rows"]);
                return new
                {
                    Status = "OK", StatusText = "OK", CodeText = "OK", Code = "2", Description = "",
                    Total = children.Count, Page = (start - 1) / Math.Max(1, rows) + 1,
                    Items = children.Skip(start - 1).Take(rows).Select(l => new
                    {
                        Id = (long)Number(l.Str("Id")),
                        Node = l.Str("Node"),
                        Name = l.Str("Name"),
                        TypeCode = l.Str("TypeCode"),
                        TypeName = call.Store.DictionaryValue("locationTypes", "Key", l.Str("TypeCode"), "Value"),
                        ParentLocationId = (long)Number(l.Str("ParentLocationId")),
                        Latitude = l.Num("Latitude"),
                        Longitude = l.Num("Longitude"),
                        Altitude = l.Num("Altitude"),
                        HasSubLocations = call.Store.Section("locations").Objects().Any(c => c.Str("ParentLocationId") == l.Str("Id")),
                        HasSubInstallations = TopInstallations(call.Store, l).Any(),
                    }).ToList(),
                };
            });

            // GetLocationDetailsOutput.
            store.Route("myib-route", "/Location.svc/details/{id}", call =>
            {
                var location = call.Store.Find("locations", "Id", call["id"]);
                if (location == null)
                    return new { Status = "ERROR", StatusText = "Not found", CodeText = "ERROR", Code = "1", Description = "No location " + call["id"] };
                var site = call.Store.FindSite(location.Str("SiteServisId"));
                return new
                {
                    Status = "OK", StatusText = "OK", CodeText = "OK", Code = "2", Description = "",
                    Item = new
                    {
                        Id = (long)Number(location.Str("Id")),
                        Node = location.Str("Node"),
                        SiteServisId = location.Str("SiteServisId"),
                        Name = location.Str("Name"),
                        LocalName = location.Str("LocalName"),
                        CustomerName = location.Str("CustomerName"),
                        TypeCode = location.Str("TypeCode"),
                        TypeName = call.Store.DictionaryValue("locationTypes", "Key", location.Str("TypeCode"), "Value"),
                        ParentLocationId = (long)Number(location.Str("ParentLocationId")),
                        SiteTypeName = site?.Str("SiteType"),
                        Latitude = location.Num("Latitude"),
                        Longitude = location.Num("Longitude"),
                        Altitude = location.Num("Altitude"),
                        SubLocationsCount = call.Store.Section("locations").Objects().Count(c => c.Str("ParentLocationId") == location.Str("Id")),
                        SubInstallationsCount = TopInstallations(call.Store, location).Count(),
                    },
                };
            });

            // GetSubinstallationsOutput: the top products of a location (or of a site's root location), or the
            // children of a product.
            store.Route("myib-route", "/Installation.svc/subinstallations/{id}/{start}/{rows}", call =>
            {
                var products = call.Store.Section("products").Objects();
                var product = call.Store.FindProduct(call["id"]);
                var parent = product == null ? ParentLocation(call.Store, call["id"]) : null;
                var items = product != null ? products.Where(p => p.Str("ParentInstallationId") == product.Str("InstallationId")).ToList()
                    : parent != null ? TopInstallations(call.Store, parent).ToList() : new List<JsonObject>();
                int start = Math.Max(1, (int)Number(call["start"])), rows = (int)Number(call["rows"]);
                return new
                {
                    Total = items.Count,
                    Items = items.Skip(start - 1).Take(rows).Select(p => new
                    {
                        Id = p.Str("InstallationId"),
                        Cid = p.Str("Cid"),
                        SerialNumber = p.Str("SerialNumber"),
                        ProductName = p.Str("ProductName"),
                        CategoryName = call.Store.DictionaryValue("categories", "Code", p.Str("CategoryCode"), "Name"),
                        HasSubInstallations = products.Any(c => c.Str("ParentInstallationId") == p.Str("InstallationId")),
                    }).ToList(),
                };
            });

            // ---- documents (DocumentService) ----

            // DocumentInternalOutput: the documents of one owner (idType = DocumentTypeInternal).
            store.Route("servis-files-getAttachmentFile", "/", call =>
            {
                var items = Documents(call, OwnerType(call["idType"]), call["id"])
                    .Select(d => new
                    {
                        Id = d.Str("Id"),
                        FileName = d.Str("Name"),
                        Length = SizeOf(call.Store, d),
                        FileCategory = d.Str("FileCategory"),
                        FileCategoryName = call.Store.DictionaryValue("fileCategories", "Key", d.Str("FileCategory"), "Value"),
                        FileCreationDate = d.Str("CreationDate"),
                        FileUpdateDate = d.Str("UpdateDate"),
                        IsExternallyVisible = d.Bool("IsExternallyVisible") ? "true" : "false",
                        Path = (string)null,
                    }).ToList();
                return new { Total = items.Count, Status = "OK", StatusText = "OK", Description = "", Items = items };
            });

            // The file of a document the user may see.
            store.Route("servis-file-download", "{id}", call =>
            {
                var document = Documents(call).FirstOrDefault(d => d.Str("Id") == call["id"]);
                return document == null ? null : Reply.File(call.Store, document.Str("File"), document.Str("Name"));
            });
        }

        // ---- helpers ----

        private static object SiteItem(JsonObject s) => new
        {
            ServisID = s.Str("ServisId"),
            NodeId = s.Str("NodeId"),
            SiteName = s.Str("Name"),
            SiteAddress = s.Str("Address"),
            City = s.Str("City"),
            Region = s.Str("Region"),
            Country = s.Str("Country"),
            CountryCode = s.Str("CountryCode"),
            ZipCode = s.Str("ZipCode"),
            Latitude = s.Str("Latitude"),
            Longitude = s.Str("Longitude"),
        };

        /// <summary>Internal users see every site; external users the sites they belong to.</summary>
        internal static bool MaySee(JsonObject user, JsonObject site)
        {
            return user.Bool("Internal") || user["Sites"].Strings().Contains(site.Str("ServisId"));
        }

        /// <summary>The documents the caller may see: external users only externally visible ones.</summary>
        private static IEnumerable<JsonObject> Documents(RouteCall call)
        {
            return call.Store.Section("documents").Objects().Where(d => call.User.Bool("Internal") || d.Bool("IsExternallyVisible"));
        }

        /// <summary>The documents of one owner (e.g. "Installation", its id) that the caller may see.</summary>
        internal static IEnumerable<JsonObject> Documents(RouteCall call, string ownerType, string ownerId)
        {
            return Documents(call).Where(d => d.Str("OwnerType") == ownerType && Json.Same(d.Str("OwnerId"), ownerId));
        }

        /// <summary>The owner type an idType number names (DocumentService.DocumentTypeInternal), or null.</summary>
        internal static string OwnerType(string idType)
        {
            return int.TryParse(idType, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 0 && n < OwnerTypes.Length ? OwnerTypes[n] : null;
        }

        /// <summary>The size in bytes of a document's file ("0" when it has none).</summary>
        internal static string SizeOf(Store store, JsonObject document)
        {
            var path = document.Str("File") == null ? null : store.FilePath(document.Str("File"));
            return path != null && System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length.ToString(CultureInfo.InvariantCulture) : "0";
        }

        internal static object Favourite(RouteCall call, string listName, bool exists, bool add)
        {
            if (!exists)
                return new { Code = "1", Description = "No item " + call["id"] };
            if (!(call.User[listName] is JsonArray list))
            {
                list = new JsonArray();
                call.User[listName] = list;
            }
            var present = list.Strings().Contains(call["id"]);
            if (add && !present)
                list.Add(call["id"]);
            if (!add && present)
                list.Remove(list.First(x => x?.ToString() == call["id"]));
            return new { Code = "2", Description = add ? "Added to favourites" : "Removed from favourites" };
        }

        private static List<string> SiteIds(RouteCall call)
        {
            return (call.BodyJson?["SiteIDs"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
        }

        private static int Months(RouteCall call)
        {
            return (int)(call.BodyJson?["Months"]?.GetValue<double>() ?? 0);
        }

        /// <summary>The products of the body's sites that the caller may see.</summary>
        private static List<JsonObject> DashboardProducts(RouteCall call)
        {
            var ids = SiteIds(call).Where(id => { var s = call.Store.FindSite(id); return s != null && MaySee(call.User, s); }).ToList();
            return call.Store.Section("products").Objects().Where(p => ids.Contains(p.Str("SiteId"))).ToList();
        }

        /// <summary>One period a month, from this month on (direction 1) or back (-1), with its installations and services.</summary>
        private static List<object> Periods(DateTime today, int months, int direction, List<(JsonObject Item, DateTime? Date)> services)
        {
            var periods = new List<object>();
            var first = new DateTime(today.Year, today.Month, 1);
            for (int gap = 0; gap < months; gap++)
            {
                var month = first.AddMonths(direction * gap);
                var inMonth = services.Where(s => s.Date.HasValue && s.Date.Value.Year == month.Year && s.Date.Value.Month == month.Month).ToList();
                periods.Add(new
                {
                    InstallationsNumber = inMonth.Select(s => s.Item.Str("InstallationId")).Distinct().Count().ToString(CultureInfo.InvariantCulture),
                    MonthName = month.ToString("MMMM", CultureInfo.InvariantCulture),
                    MonthsGap = gap.ToString(CultureInfo.InvariantCulture),
                    PeriodLabel = month.ToString("MMMM yyyy", CultureInfo.InvariantCulture),
                    ServicesNumber = inMonth.Count.ToString(CultureInfo.InvariantCulture),
                });
            }
            return periods;
        }

        private static List<object> Group(List<JsonObject> products, string field, Func<string, string> name)
        {
            return products.GroupBy(p => p.Str(field)).Where(g => !string.IsNullOrEmpty(g.Key))
                .Select(g => (object)new { Id = g.Key, Name = name(g.Key) ?? g.Key, Count = g.Count(), Quantity = g.Count() }).ToList();
        }

        /// <summary>The location a site stands for (its location without a parent).</summary>
        private static JsonObject RootLocation(Store store, JsonObject site)
        {
            return store.Section("locations").Objects().FirstOrDefault(l => l.Str("SiteServisId") == site.Str("ServisId") && l.Str("ParentLocationId") == "0");
        }

        /// <summary>A location by id, or the root location of a site by its ServisId.</summary>
        private static JsonObject ParentLocation(Store store, string id)
        {
            var site = store.FindSite(id);
            return site != null ? RootLocation(store, site) : store.Find("locations", "Id", id);
        }

        /// <summary>Products standing in a location that are not part of another product.</summary>
        private static IEnumerable<JsonObject> TopInstallations(Store store, JsonObject location)
        {
            return store.Section("products").Objects().Where(p => p.Str("LocationId") == location.Str("Id") && string.IsNullOrEmpty(p.Str("ParentInstallationId")));
        }

        private static object LocationTree(Store store, JsonObject location, int level)
        {
            return new
            {
                NodeId = location.Str("Node"),
                Name = location.Str("Name"),
                CustomerName = location.Str("CustomerName"),
                Type = location.Str("TypeCode"),
                TypeName = store.DictionaryValue("locationTypes", "Key", location.Str("TypeCode"), "Value"),
                Level = level.ToString(CultureInfo.InvariantCulture),
                HasInstalls = store.Section("products").Objects().Any(p => p.Str("LocationId") == location.Str("Id")) ? "Y" : "N",
                Locations = store.Section("locations").Objects().Where(l => l.Str("ParentLocationId") == location.Str("Id"))
                    .Select(l => LocationTree(store, l, level + 1)).ToList(),
            };
        }

        private static double Km(double lat, double lon, JsonObject site)
        {
            double? siteLat = site.Num("Latitude"), siteLon = site.Num("Longitude");
            if (siteLat == null || siteLon == null)
                return double.MaxValue;
            const double r = 6371.0;
            double dLat = (siteLat.Value - lat) * Math.PI / 180, dLon = (siteLon.Value - lon) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat * Math.PI / 180) * Math.Cos(siteLat.Value * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * r * Math.Asin(Math.Sqrt(a));
        }

        internal static double Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }

        private static bool TryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }
}
