// Stand-in for the back end's favourites, "my products" and registration routes (issue 9): the internal
// user's favourite sites and installations in myIB (list, add, delete, kept in the user's FavouriteSites /
// FavouriteProducts), the installations list the app posts to ("installations-app-post": a user's products,
// or the products matching a column filter, with search and paging), the user's site and product
// registrations with their statuses, and the statuses of given site registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class FavoriteRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // FavoritesSitesInternalOutput (SiteService.GetFavoritesInternal).
            store.Route("myib-route", "/Site.svc/favourites", call => new
            {
                Code = "2",
                Description = "",
                Items = call.User["FavouriteSites"].Strings()
                    .Select(id => call.Store.FindSite(id)).Where(s => s != null)
                    .Select(s => new
                    {
                        ServisId = s.Str("ServisId"),
                        Name = s.Str("Name"),
                        CityLocalName = s.Str("CityLocalName"),
                        CityName = s.Str("City"),
                        CountryCode = s.Str("CountryCode"),
                        Address = s.Str("Address"),
                    }).ToList(),
            });

            // Response {Code, Description}: Code "2" when done (Add/DeleteSiteFromFavoritesInternal).
            store.Route("myib-route", "/Site.svc/favourite/add/{id}", call =>
                Toggle(call, "FavouriteSites", call.Store.FindSite(call["id"]) != null, true));
            store.Route("myib-route", "/Site.svc/favourite/delete/{id}", call =>
                Toggle(call, "FavouriteSites", call.Store.FindSite(call["id"]) != null, false));

            // FavoritesProductsInternalOutput (ProductService.GetFavoritesInternal).
            store.Route("myib-route", "/Installation.svc/favourites", call => new
            {
                Status = "OK",
                StatusText = "OK",
                Description = "",
                CodeText = "OK",
                Items = call.User["FavouriteProducts"].Strings()
                    .Select(id => call.Store.FindProduct(id)).Where(p => p != null)
                    .Select(p => new
                    {
                        Id = p.Str("InstallationId"),
                        ServisId = p.Str("InstallationId"),
                        SerialNumber = p.Str("SerialNumber"),
                        Description = p.Str("Description"),
                        CategoryCode = p.Str("CategoryCode"),
                        CategoryName = DictionaryName(call.Store, "categories", p.Str("CategoryCode")),
                        Cid = p.Str("Cid"),
                        ProductName = p.Str("ProductName"),
                        ProductGroup = p.Str("ProductGroup"),
                        ProductGroupName = DictionaryName(call.Store, "productGroups", p.Str("ProductGroup")),
                        Status = p.Str("Status"),
                        IsFavourite = true,
                        Path = (string)null,
                        ManufacturingDate = p.Str("ManufacturingDate"),
                    }).ToList(),
            });

            store.Route("myib-route", "/Installation.svc/favourite/add/{id}", call =>
                Toggle(call, "FavouriteProducts", call.Store.FindProduct(call["id"]) != null, true));
            store.Route("myib-route", "/Installation.svc/favourite/delete/{id}", call =>
                Toggle(call, "FavouriteProducts", call.Store.FindProduct(call["id"]) != null, false));

            // ProductOutput {Items, Total}. Form: EMAIL (that user's products) and/or filter (a URL-escaped
            // JSON list of {COLUMN_NAME, CONDITION_TYPE, VALUES}), SEARCHTXT (contains), Page/PageSize.
            store.Route("installations-app-post", null, call =>
            {
                IEnumerable<JsonObject> products = call.Store.Section("products").Objects();

                var email = call["EMAIL"];
                if (!string.IsNullOrEmpty(email))
                {
                    var owned = call.Store.FindUser(email)?["Products"].Strings() ?? new List<string>();
                    products = products.Where(p => owned.Contains(p.Str("InstallationId")));
                }

                var filter = call["filter"];
                if (!string.IsNullOrEmpty(filter))
                {
                    foreach (var condition in JsonNode.Parse(Uri.UnescapeDataString(filter)).Objects())
                    {
                        var field = ColumnField(condition.Str("COLUMN_NAME"));
                        var values = condition["VALUES"].Strings();
                        products = products.Where(p => values.Any(v => Json.Same(p.Str(field), v))).ToList();
                    }
                }

                var search = call["SEARCHTXT"];
                if (!string.IsNullOrEmpty(search))
                {
                    products = products.Where(p => new[] { "SerialNumber", "ProductName", "Cid", "InstallationId", "Description" }
                        .Any(f => (p.Str(f) ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0));
                }

                var all = products.ToList();
                var page = all.AsEnumerable();
                if (int.TryParse(call["Page"], out var pageNo) && int.TryParse(call["PageSize"], out var size) && pageNo > 0 && size > 0)
                {
                    page = all.Skip((pageNo - 1) * size).Take(size);
                }

                return new { Items = page.Select(p => ProductRow(call.Store, p)).ToList(), Total = all.Count };
            });

            // RegisteredSitesOutput (SiteService.GetRegisteredSitesPerUser): the caller's site registrations.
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

            // RegisteredProductsOutput (ProductService.GetRegisteredProducts): the caller's product
            // registrations, sorted by the posted sort (COLUMN_NAME, IS_DESC "Y") and paged (page, pageSize).
            store.Route("servis/ProductRegistration/registrations", null, call =>
            {
                var all = call.Store.Section("productRegistrations").Objects()
                    .Where(r => Json.Same(r.Str("UserName"), call.Email)).ToList();

                var sort = call["sort"];
                if (!string.IsNullOrEmpty(sort))
                {
                    foreach (var key in JsonNode.Parse(sort).Objects().Reverse())
                    {
                        var column = key.Str("COLUMN_NAME");
                        all = key.Str("IS_DESC") == "Y"
                            ? all.OrderByDescending(r => r.Str(column), StringComparer.Ordinal).ToList()
                            : all.OrderBy(r => r.Str(column), StringComparer.Ordinal).ToList();
                    }
                }

                int pageNo = int.TryParse(call["page"], out var p) && p > 0 ? p : 1;
                int size = int.TryParse(call["pageSize"], out var s) && s > 0 ? s : all.Count;
                return new
                {
                    Total = all.Count,
                    Page = pageNo,
                    Status = "OK",
                    StatusText = "OK",
                    Description = "",
                    CodeText = "OK",
                    Items = all.Skip((pageNo - 1) * size).Take(size).Select(r => new
                    {
                        Category = r.Str("Category"),
                        Cid = r.Str("CID"),
                        CustomerTag = r.Str("CustomerTag"),
                        HasAccessToInstallation = r.Str("HasAccessToInstallation"),
                        InstallationId = r.Str("InstallationID"),
                        LastUpdate = r.Str("LastUpdate"),
                        MreId = r.Str("MreID"),
                        RegistrationDate = r.Str("RegistrationDate"),
                        SerialNumber = r.Str("SerialNumber"),
                        SiteId = r.Str("SiteID"),
                        SreId = r.Str("SreID"),
                        Status = r.Str("Status"),
                        StatusName = r.Str("StatusName"),
                    }).ToList(),
                };
            });

            // SiteStatusesInternalOutput (SiteService.GetStatusesInternal): body is a JSON array of
            // registration ids; Code "2" with the status of each known one.
            store.Route("myib-site-registration-post-statuses", null, call =>
            {
                var ids = (call.BodyJson as JsonArray)?.Select(x => x?.ToJsonString()).ToList();
                if (ids == null)
                {
                    return new { Code = "1", Description = "A list of registration ids is expected.", Items = new List<object>() };
                }
                return new
                {
                    Code = "2",
                    Description = "",
                    Items = call.Store.Section("siteRegistrations").Objects()
                        .Where(r => ids.Contains(r.Str("RegistrationId")))
                        .Select(r => (object)new
                        {
                            ID = int.Parse(r.Str("RegistrationId")),
                            StatusDate = r.Str("StatusDate"),
                            SiteId = r.Str("SiteId"),
                            Status = r.Str("Status"),
                        }).ToList(),
                };
            });
        }

        /// <summary>Adds the id to (or removes it from) the caller's list; Code "1" for an unknown object.</summary>
        private static object Toggle(RouteCall call, string list, bool exists, bool add)
        {
            if (!exists)
            {
                return new { Code = "1", Description = "Object " + call["id"] + " was not found." };
            }
            if (!(call.User[list] is JsonArray ids))
            {
                ids = new JsonArray();
                call.User[list] = ids;
            }
            var present = ids.FirstOrDefault(x => Json.Same(x?.GetValue<string>(), call["id"]));
            if (add && present == null)
            {
                ids.Add(call["id"]);
            }
            else if (!add && present != null)
            {
                ids.Remove(present);
            }
            return new { Code = "2", Description = add ? "Added to favourites." : "Removed from favourites." };
        }

        /// <summary>One ProductOutput.Product: the installation with its site's columns.</summary>
        private static object ProductRow(Store store, JsonObject p)
        {
            var site = store.FindSite(p.Str("SiteId"));
            return new
            {
                MatServisId = p.Str("InstallationId"),
                MatSerialNumber = p.Str("SerialNumber"),
                MatStatusName = DictionaryValue(store, "installationStatuses", p.Str("Status")),
                CID = p.Str("Cid"),
                ProductName = p.Str("ProductName"),
                DBUName = DictionaryName(store, "categories", p.Str("CategoryCode")),
                DSYName = p.Str("Description"),
                SitServisId = p.Str("SiteId"),
                SitName = site?.Str("Name"),
                SitFullAddress = site == null ? null : $"{site.Str("Address")}, {site.Str("ZipCode")} {site.Str("City")}, {site.Str("Country")}",
                SitLatitude = site?.Num("Latitude") ?? 0,
                SitLongitude = site?.Num("Longitude") ?? 0,
            };
        }

        /// <summary>The installation field behind a column name of the filter.</summary>
        private static string ColumnField(string column)
        {
            switch (column)
            {
                case "SIT_SERVIS_ID": return "SiteId";
                case "MAT_SERVIS_ID": return "InstallationId";
                case "MAT_SERIAL_NUMBER": return "SerialNumber";
                case "CID": return "Cid";
                default: return column;
            }
        }

        private static string DictionaryName(Store store, string dictionary, string code)
        {
            return store.Dictionary(dictionary).Objects().FirstOrDefault(x => Json.Same(x.Str("Code"), code))?.Str("Name");
        }

        private static string DictionaryValue(Store store, string dictionary, string key)
        {
            return store.Dictionary(dictionary).Objects().FirstOrDefault(x => Json.Same(x.Str("Key"), key))?.Str("Value");
        }
    }
}
