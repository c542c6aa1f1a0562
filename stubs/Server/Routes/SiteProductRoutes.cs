// Stand-in for the portal's product-list routes that a site's Products tab calls (ProductService):
// "installations-app-post" (the external product query: by site filter, by the user's e-mail, by product id,
// with a text search and paging), myIB's Installation.svc/find (the internal products of a site with filters)
// and the internal product favourite toggles. Answered from data.json's products and users.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class SiteProductRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // ProductOutput. The form holds COLUMNS, filter (escaped JSON: [{COLUMN_NAME, CONDITION_TYPE, VALUES}]),
            // EMAIL, SearchTxt, Page and PageSize; external users get only products of their sites or their own.
            store.Route("installations-app-post", null, call =>
            {
                var products = call.Store.Section("products").Objects().Where(p => MaySee(call, p));
                var filterText = call["filter"];
                if (!string.IsNullOrEmpty(filterText))
                {
                    foreach (var condition in JsonNode.Parse(Uri.UnescapeDataString(filterText)).Objects())
                    {
                        var values = condition["VALUES"].Strings();
                        var field = condition.Str("COLUMN_NAME") == "SIT_SERVIS_ID" ? "SiteId" : condition.Str("COLUMN_NAME") == "MAT_SERVIS_ID" ? "InstallationId" : null;
                        products = field == null ? Enumerable.Empty<JsonObject>() : products.Where(p => values.Contains(p.Str(field))).ToList();
                    }
                }
                var email = call["EMAIL"];
                if (!string.IsNullOrEmpty(email))
                {
                    var owner = call.Store.FindUser(email);
                    var own = owner?["Products"].Strings() ?? new List<string>();
                    products = products.Where(p => own.Contains(p.Str("InstallationId")));
                }
                var text = call["SearchTxt"];
                if (!string.IsNullOrEmpty(text))
                {
                    products = products.Where(p => new[] { "SerialNumber", "ProductName", "Cid", "InstallationId" }
                        .Any(f => (p.Str(f) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
                }
                var list = products.ToList();
                int page = Math.Max(1, (int)SiteRoutes.Number(call["Page"]));
                int size = (int)SiteRoutes.Number(call["PageSize"]);
                var shown = size > 0 ? list.Skip((page - 1) * size).Take(size) : list;
                return new { Total = list.Count, Items = shown.Select(p => Product(call.Store, p)).ToList() };
            });

            // ProductInternalOutput: the site's products, filtered by the form (serialNumber, categoryCodes, cids,
            // productGroups as ["x"], isFavourite), paged by startRow/rows.
            store.Route("myib-route", "/Installation.svc/find/{siteId}", call =>
            {
                var favourites = call.User["FavouriteProducts"].Strings();
                var products = call.Store.Section("products").Objects().Where(p => p.Str("SiteId") == call["siteId"]);
                var serial = call["serialNumber"];
                if (!string.IsNullOrEmpty(serial))
                    products = products.Where(p => (p.Str("SerialNumber") ?? "").IndexOf(serial, StringComparison.OrdinalIgnoreCase) >= 0);
                products = Filter(products, "CategoryCode", call["categoryCodes"]);
                products = Filter(products, "Cid", call["cids"]);
                products = Filter(products, "ProductGroup", call["productGroups"]);
                if (call["isFavourite"] == "true")
                    products = products.Where(p => favourites.Contains(p.Str("InstallationId")));
                var list = products.ToList();
                int start = Math.Max(1, (int)SiteRoutes.Number(call["startRow"])), rows = (int)SiteRoutes.Number(call["rows"]);
                return new
                {
                    Total = list.Count,
                    Items = list.Skip(start - 1).Take(rows).Select(p => new
                    {
                        ServisId = p.Str("InstallationId"),
                        Cid = p.Str("Cid"),
                        ProductName = p.Str("ProductName"),
                        CategoryName = call.Store.DictionaryValue("categories", "Code", p.Str("CategoryCode"), "Name"),
                        SerialNumber = p.Str("SerialNumber"),
                        IsFavorite = favourites.Contains(p.Str("InstallationId")),
                        IsDownloaded = false,
                    }).ToList(),
                };
            });

            store.Route("myib-route", "/Installation.svc/favourite/add/{id}", call => SiteRoutes.Favourite(call, "FavouriteProducts", call.Store.FindProduct(call["id"]) != null, true));
            store.Route("myib-route", "/Installation.svc/favourite/delete/{id}", call => SiteRoutes.Favourite(call, "FavouriteProducts", call.Store.FindProduct(call["id"]) != null, false));
        }

        /// <summary>Internal users see every product; external users those of their sites and their own.</summary>
        internal static bool MaySee(RouteCall call, JsonObject product)
        {
            return call.User.Bool("Internal")
                   || call.User["Sites"].Strings().Contains(product.Str("SiteId"))
                   || call.User["Products"].Strings().Contains(product.Str("InstallationId"));
        }

        /// <summary>A filter value is a JSON array of codes (["LVD"]); empty means no filter.</summary>
        private static IEnumerable<JsonObject> Filter(IEnumerable<JsonObject> products, string field, string codes)
        {
            if (string.IsNullOrEmpty(codes))
                return products;
            var values = JsonNode.Parse(codes).Strings();
            return products.Where(p => values.Contains(p.Str(field)));
        }

        private static object Product(Store store, JsonObject p)
        {
            var site = store.FindSite(p.Str("SiteId"));
            var group = store.DictionaryEntry("productGroups", "Code", p.Str("ProductGroup"));
            return new
            {
                MatServisId = p.Str("InstallationId"),
                MatSerialNumber = p.Str("SerialNumber"),
                MatStatusName = store.DictionaryValue("installationStatuses", "Key", p.Str("Status"), "Value"),
                CID = p.Str("Cid"),
                ProductName = p.Str("ProductName"),
                DBUName = group?.Str("BusinessUnit"),
                DSYName = group?.Str("Name"),
                SitServisId = p.Str("SiteId"),
                SitName = site?.Str("Name"),
                SitFullAddress = site == null ? null : string.Join(", ", new[] { site.Str("Address"), site.Str("ZipCode") + " " + site.Str("City"), site.Str("Country") }),
                SitLatitude = site?.Num("Latitude") ?? 0,
                SitLongitude = site?.Num("Longitude") ?? 0,
                IsFavorite = false,
                IsDownloaded = false,
            };
        }
    }
}
