/*
 * Defines a key-based settings store. SaveData and GetData write and read any object under a
 * preference key plus an optional extra string. The Update and Delete methods maintain per-user
 * collections, addressed by the user's email and a preference name, for favorites, sites and
 * products to confirm, environments, and product drafts. Each draft and offline product method
 * takes a SettingsService.Action that defaults to ADD. ClearCache is scoped to one user, while
 * ClearSession takes no user.
 */
using altavel.Models;
using altavel.Models.Api.Product.Output;
using altavel.Models.Drafts;
using altavel.Models.Settings;
using altavel.Models.Sqlite;
using altavel.Services.Implementations;
using ProductOutput = altavel.Models.Api.Product.Output.ProductOutput;

namespace altavel.Services.Interfaces
{
    public interface ISettingsService
    {
        void SaveData(object data, string prefKey, string extra = "");

        /// <summary>
        /// The caller picks T, which should match the type SaveData stored under the same prefKey
        /// and extra.
        /// </summary>
        T GetData<T>(string prefKey, string extra = "");

        void UpdateFavoriteSite(SiteModel site, string userEmail);

        void UpdateFavoriteProduct(ProductOutput.Product product, string userEmail);

        void UpdateSiteToConfirm(SiteModel site, string userEmail);

        void UpdateSite(SiteModel site, string userEmail);

        void UpdateProductToConfirm(ProductSqlModel product, string userEmail);

        /// <summary>
        /// The class constraint limits the generic array methods to reference types.
        /// </summary>
        void UpdateArray<T>(T data, string userEmail, string pref) where T : class;

        void UpdateEnviroment(SettingsEnviroment data, string userEmail, string pref);

        void ClearCache(string userEmail);

        void ClearSession();

        /// <summary>
        /// The internal and external variants of each draft and offline product method take
        /// different draft models, so the two kinds are never mixed in one call.
        /// </summary>
        void UpdateOfflineProductsArrayInternal(ProductDraftDetails draft, string userEmail, string pref, SettingsService.Action action = SettingsService.Action.ADD);

        void UpdateOfflineProductsArrayExternal(ProductDraftExternalDetails draft, string userEmail, string pref, SettingsService.Action action = SettingsService.Action.ADD);

        void UpdateDraftsArrayInternal(ViewModels.Products.Internal.NewProductInternalViewModel.NewProductInternalDraft draft, string userEmail, string pref, SettingsService.Action action = SettingsService.Action.ADD);

        void UpdateDraftsArrayExternal(ViewModels.NewProductViewModel.NewProductDraft draft, string userEmail, string pref, SettingsService.Action action = SettingsService.Action.ADD);

        void DeleteDraftFromArray<T>(T data, string userEmail, string pref) where T : class;

        void DeleteExternalDraftFromArray<T>(T data, string userEmail, string pref) where T : class;

        /// <summary>
        /// Unlike the two generic delete methods, this one takes the draft as a plain object.
        /// </summary>
        void DeleteProductDraftFromArray(object data, string userEmail, string pref);
    }
}
