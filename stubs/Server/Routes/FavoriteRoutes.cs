// Stand-in for the back end's favourites and registration routes that SiteRoutes and
// SiteProductRoutes do not serve: the internal user's favourite installations in myIB (the user's
// FavouriteProducts; the toggles are in SiteProductRoutes) and the user's product registrations with their
// statuses, paged and sorted.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class FavoriteRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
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
                        CategoryName = call.Store.DictionaryValue("categories", "Code", p.Str("CategoryCode"), "Name"),
                        Cid = p.Str("Cid"),
                        ProductName = p.Str("ProductName"),
                        ProductGroup = p.Str("ProductGroup"),
                        ProductGroupName = call.Store.DictionaryValue("productGroups", "Code", p.Str("ProductGroup"), "Name"),
                        Status = p.Str("Status"),
                        IsFavourite = true,
                        Path = (string)null,
                        ManufacturingDate = p.Str("ManufacturingDate"),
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
        }
    }
}
