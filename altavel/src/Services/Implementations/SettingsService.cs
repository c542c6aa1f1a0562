/*
 * Persists app data as JSON strings in Xamarin.Essentials Preferences. The key is prefKey followed
 * by an extra part, usually the user email, and when extra is not empty it gets _TEST or _PROD for
 * the current environment. SaveData and GetData build the key in the same way, and every other
 * method reads a list, changes it in memory and writes the whole list back. The changes are
 * toggles that add an item or remove the one matching a chosen field, upserts driven by Action,
 * and removals chosen by runtime type. Nothing serializes these read-modify-write sequences, and a
 * missing key is treated as an empty list.
 */
using altavel.Models;
using altavel.Models.Api.Product.Output;
using altavel.Models.Drafts;
using altavel.Models.Settings;
using altavel.Models.Sqlite;
using altavel.Services.Interfaces;
using altavel.ViewModels;
using altavel.ViewModels.Products.Internal;
using static altavel.ViewModels.SitesListViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace altavel.Services.Implementations
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// This is read on each call, so switching App.TestEnvironment makes later calls use the
        /// other environment's keys.
        /// </summary>
        private bool IsTestEnv
        {
            get
            {
                return App.TestEnvironment;
            }
        }

        public void SaveData(object data, string prefKey, string extra = "")
        {
            string dataString = JsonConvert.SerializeObject(data);
            if (!string.IsNullOrEmpty(extra) && prefKey != "USER_SETTINGS_ENVIROMENT")
            {
                extra = $"{extra}_{(IsTestEnv ? "TEST" : "PROD")}";
            }

            Preferences.Set(prefKey + extra, dataString);
        }

        /// <summary>
        /// The key is built exactly as in SaveData, so the two must change together. An absent key
        /// returns default, which is null for lists. Stored JSON null also deserializes to null.
        /// </summary>
        public T GetData<T>(string prefKey, string extra = "")
        {
            if (!string.IsNullOrEmpty(extra) && prefKey != "USER_SETTINGS_ENVIROMENT")
            {
                extra = $"{extra}_{(IsTestEnv ? "TEST" : "PROD")}";
            }
            string objectString = Preferences.Get(prefKey + extra, null);
            if (objectString == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(objectString);
        }

        /// <summary>
        /// Toggles by Name. A site whose name is already listed removes that entry, even if the
        /// other fields differ, and otherwise the given site is added.
        /// </summary>
        public void UpdateSiteToConfirm(SiteModel site, string userEmail)
        {
            string pref = PrefNames.SitesNotConfirmed;
            List<SiteModel> data = GetData<List<SiteModel>>(pref, userEmail);
            if (data == null)
            {
                data = new List<SiteModel>();
            }

            var alreadyExist = data.FirstOrDefault(x => x.Name == site.Name);

            if (alreadyExist != null)
            {
                data.Remove(alreadyExist);
            }
            else
            {
                data.Add(site);
            }

            SaveData(data, pref, userEmail);
        }

        /// <summary>
        /// Replaces by location, treating an entry with equal Latitude and Longitude as the same
        /// site. The updated site is always appended, so a replaced entry moves to the end of the
        /// list.
        /// </summary>
        public void UpdateSite(SiteModel updatedSite, string userEmail)
        {
            string pref = PrefNames.SitesNotConfirmed;
            List<SiteModel> data = GetData<List<SiteModel>>(pref, userEmail);
            if (data == null)
            {
                data = new List<SiteModel>();
            }

            var alreadyExist = data.Where(x => x.Latitude == updatedSite.Latitude && x.Longitude == updatedSite.Longitude).FirstOrDefault();

            if (alreadyExist != null)
            {
                data.Remove(alreadyExist);
            }
            data.Add(updatedSite);

            SaveData(data, pref, userEmail);
        }

        public void UpdateProductToConfirm(ProductSqlModel product, string userEmail)
        {
            string pref = PrefNames.ProductsNotConfirmed;
            List<ProductSqlModel> data = GetData<List<ProductSqlModel>>(pref, userEmail);
            if (data == null)
            {
                data = new List<ProductSqlModel>();
            }

            // Contains and Remove use ProductSqlModel's Equals to decide membership.
            if (data.Contains(product))
            {
                data.Remove(product);
            }
            else
            {
                data.Add(product);
            }

            SaveData(data, pref, userEmail);
        }

        /// <summary>
        /// Toggles a favorite product by MatServisId under the user's favorites key.
        /// </summary>
        public void UpdateFavoriteProduct(ProductOutput.Product product, string userEmail)
        {
            List<ProductOutput.Product> data = GetData<List<ProductOutput.Product>>(PrefNames.FavoritesProducts, userEmail);
            if (data == null)
            {
                data = new List<ProductOutput.Product>();
            }

            var existing = data.FirstOrDefault(x => x.MatServisId == product.MatServisId);
            if (existing != null)
            {
                data.Remove(existing);
            }
            else
            {
                data.Add(product);
            }

            SaveData(data, PrefNames.FavoritesProducts, userEmail);
        }

        /// <summary>
        /// Toggles a favorite site by ServisID in the same way as products.
        /// </summary>
        public void UpdateFavoriteSite(SiteModel site, string userEmail)
        {
            List<SiteModel> data = GetData<List<SiteModel>>(PrefNames.FavoritesSites, userEmail);
            if (data == null)
            {
                data = new List<SiteModel>();
            }

            var existing = data.FirstOrDefault(x => x.ServisID == site.ServisID);
            if (existing != null)
            {
                data.Remove(existing);
            }
            else
            {
                data.Add(site);
            }

            SaveData(data, PrefNames.FavoritesSites, userEmail);
        }

        public void UpdateArray<T>(T data, string userEmail, string pref) where T : class
        {
            // The list is read back as List<object>, so the stored items are whatever Json.NET
            // produces for untyped elements, not T.
            List<object> dataList = GetData<List<object>>(pref, userEmail);
            if (dataList == null)
            {
                dataList = new List<object>();
            }

            var existing = dataList.FirstOrDefault(x => x == data);
            if (existing != null)
            {
                dataList.Remove(existing);
            }
            else
            {
                dataList.Add(data);
            }

            SaveData(dataList, pref, userEmail);
        }

        public void UpdateEnviroment(SettingsEnviroment data, string userEmail, string pref)
        {
            // When nothing is stored, a new SettingsEnviroment serves as the previous value in the
            // comparison.
            SettingsEnviroment lastEnviroment = GetData<SettingsEnviroment>(pref, userEmail);
            if (lastEnviroment == null)
            {
                lastEnviroment = new SettingsEnviroment();
            }
            if(lastEnviroment.Enviroment != data.Enviroment)
            {
                SaveData(null, pref, userEmail);
            }

            SaveData(data, pref, userEmail);
        }


        /// <summary>
        /// Chooses the element type from the runtime type of data. It then removes the stored entry
        /// with the same ServisID from the list of that type under pref. A null argument or any
        /// other type returns without writing, and pref must hold a list of the matching type.
        /// </summary>
        public void DeleteDraftFromArray<T>(T data, string userEmail, string pref) where T : class
        {
            if (data == null)
            {
                return;
            }

            if (data is SiteDraftDetails)
            {
                SiteDraftDetails siteData = data as SiteDraftDetails;
                List<SiteDraftDetails> dataList = GetData<List<SiteDraftDetails>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<SiteDraftDetails>();
                }

                var existing = dataList.FirstOrDefault(x => x.SiteDetails.ServisID == siteData.SiteDetails.ServisID);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }
            else if (data is SiteListItemInternal)
            {
                SiteListItemInternal siteData = data as SiteListItemInternal;
                List<SiteListItemInternal> dataList = GetData<List<SiteListItemInternal>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<SiteListItemInternal>();
                }

                var existing = dataList.FirstOrDefault(x => x.Site.ServisID == siteData.Site.ServisID);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }

        }

        public void DeleteExternalDraftFromArray<T>(T data, string userEmail, string pref) where T : class
        {
            // There is no explicit null check here, because `is` does not match null and a null
            // argument falls through both branches.
            if (data is SiteDraftExternalDetails)
            {
                SiteDraftExternalDetails siteData = data as SiteDraftExternalDetails;
                List<SiteDraftExternalDetails> dataList = GetData<List<SiteDraftExternalDetails>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<SiteDraftExternalDetails>();
                }

                var existing = dataList.FirstOrDefault(x => x.SiteDetails.ServisID == siteData.SiteDetails.ServisID);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }
            else if (data is SiteListItem)
            {
                SiteListItem siteData = data as SiteListItem;
                List<SiteListItem> dataList = GetData<List<SiteListItem>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<SiteListItem>();
                }

                var existing = dataList.FirstOrDefault(x => x.Site.ServisID == siteData.Site.ServisID);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }
        }

        /// <summary>
        /// External product drafts match on ProductDetails.ServisId and internal ones on
        /// ProductDetails.Item.Cid. Other types write nothing.
        /// </summary>
        public void DeleteProductDraftFromArray(object data, string userEmail, string pref)
        {
            if (data is ProductDraftExternalDetails)
            {
                ProductDraftExternalDetails productDraft = data as ProductDraftExternalDetails;
                List<ProductDraftExternalDetails> dataList = GetData<List<ProductDraftExternalDetails>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<ProductDraftExternalDetails>();
                }

                var existing = dataList.FirstOrDefault(x => x.ProductDetails.ServisId == productDraft.ProductDetails.ServisId);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }
            else if (data is ProductDraftDetails)
            {
                ProductDraftDetails productDraft = data as ProductDraftDetails;
                List<ProductDraftDetails> dataList = GetData<List<ProductDraftDetails>>(pref, userEmail);
                if (dataList == null)
                {
                    dataList = new List<ProductDraftDetails>();
                }

                var existing = dataList.FirstOrDefault(x => x.ProductDetails.Item.Cid == productDraft.ProductDetails.Item.Cid);
                if (existing != null)
                {
                    dataList.Remove(existing);
                }

                SaveData(dataList, pref, userEmail);
            }
        }


        /// <summary>
        /// Upserts a draft keyed by ProductDetails.Item.InstallationId. DELETE removes a match, any
        /// other action replaces it in place, and a draft with no match is appended.
        /// </summary>
        public void UpdateOfflineProductsArrayInternal(ProductDraftDetails draft, string userEmail, string pref, Action action = Action.ADD)
        {
            List<ProductDraftDetails> dataList = GetData<List<ProductDraftDetails>>(pref, userEmail);
            if (dataList == null)
            {
                dataList = new List<ProductDraftDetails>();
            }

            var existing = dataList.FirstOrDefault(x => x.ProductDetails.Item.InstallationId == draft.ProductDetails.Item.InstallationId);
            if (existing != null)
            {
                if (action == Action.DELETE)
                {
                    dataList.Remove(existing);
                }
                else
                {
                    // FindIndex finds the same first match as FirstOrDefault, so the replacement
                    // keeps the entry's position in the list.
                    dataList[dataList.FindIndex(item => item.ProductDetails.Item.InstallationId == draft.ProductDetails.Item.InstallationId)] = draft;
                }
            }
            else
            {
                dataList.Add(draft);
            }
            SaveData(dataList, pref, userEmail);
        }

        /// <summary>
        /// Same upsert as the internal version, keyed by ProductDetails.ServisId.
        /// </summary>
        public void UpdateOfflineProductsArrayExternal(ProductDraftExternalDetails draft, string userEmail, string pref, Action action = Action.ADD)
        {
            List<ProductDraftExternalDetails> dataList = GetData<List<ProductDraftExternalDetails>>(pref, userEmail);
            if (dataList == null)
            {
                dataList = new List<ProductDraftExternalDetails>();
            }

            var existing = dataList.FirstOrDefault(x => x.ProductDetails.ServisId == draft.ProductDetails.ServisId);
            if (existing != null)
            {
                if (action == Action.DELETE)
                {
                    dataList.Remove(existing);
                }
                else
                {
                    dataList[dataList.FindIndex(item => item.ProductDetails.ServisId == draft.ProductDetails.ServisId)] = draft;
                }
            }
            else
            {
                dataList.Add(draft);
            }
            SaveData(dataList, pref, userEmail);
        }

        /// <summary>
        /// Same upsert keyed by DraftId, for internal new-product drafts.
        /// </summary>
        public void UpdateDraftsArrayInternal(NewProductInternalViewModel.NewProductInternalDraft draft, string userEmail, string pref, Action action = Action.ADD)
        {
            List<NewProductInternalViewModel.NewProductInternalDraft> dataList = GetData<List<NewProductInternalViewModel.NewProductInternalDraft>>(pref, userEmail);
            if (dataList == null)
            {
                dataList = new List<NewProductInternalViewModel.NewProductInternalDraft>();
            }

            var existing = dataList.FirstOrDefault(x => x.DraftId == draft.DraftId);
            if (existing != null)
            {
                if (action == Action.DELETE)
                {
                    dataList.Remove(existing);
                }
                else
                {
                    dataList[dataList.FindIndex(item => item.DraftId == draft.DraftId)] = draft;
                }
            }
            else
            {
                dataList.Add(draft);
            }
            SaveData(dataList, pref, userEmail);
        }

        /// <summary>
        /// Same upsert keyed by DraftId, for external new-product drafts.
        /// </summary>
        public void UpdateDraftsArrayExternal(NewProductViewModel.NewProductDraft draft, string userEmail, string pref, Action action = Action.ADD)
        {
            List<NewProductViewModel.NewProductDraft> dataList = GetData<List<NewProductViewModel.NewProductDraft>>(pref, userEmail);
            if (dataList == null)
            {
                dataList = new List<NewProductViewModel.NewProductDraft>();
            }

            var existing = dataList.FirstOrDefault(x => x.DraftId == draft.DraftId);
            if (existing != null)
            {
                if (action == Action.DELETE)
                {
                    dataList.Remove(existing);
                }
                else
                {
                    dataList[dataList.FindIndex(item => item.DraftId == draft.DraftId)] = draft;
                }
            }
            else
            {
                dataList.Add(draft);
            }
            SaveData(dataList, pref, userEmail);
        }

        /// <summary>
        /// Stores JSON null for the user's cached sites and products, so GetData returns null for
        /// them afterwards.
        /// </summary>
        public void ClearCache(string userEmail)
        {
            SaveData(null, PrefNames.UserSites, userEmail);
            SaveData(null, PrefNames.UserProducts, userEmail);
        }

        public void ClearSession()
        {
            // Saved with no extra, so the key is exactly USER_INFO, shared across users and
            // environments.
            SaveData(null, PrefNames.UserSessionInfo);
        }

        /// <summary>
        /// In the upsert methods only DELETE differs, while UPDATE and ADD both replace a match or
        /// append.
        /// </summary>
        public enum Action
        {
            DELETE,
            UPDATE,
            ADD
        }
    }
}
