/*
 * Holds the preference key prefixes that SettingsService combines with a per-user suffix to store
 * JSON data. The values are settable static properties, so a change at runtime redirects every
 * later read and write that uses that key. Data saved under an earlier value is not found
 * afterwards.
 */
namespace altavel.Services.Implementations
{
    public static class PrefNames
    {

        //Shared
        public static string UserSessionInfo { get; set; } = "USER_INFO";

        public static string UserSites { get; set; } = "USER_SITES";

        public static string UserProducts { get; set; } = "USER_PRODUCTS";

        public static string SitesNotConfirmed { get; set; } = "SITES_NOT_CONFIRMED";

        public static string ProductsNotConfirmed { get; set; } = "PRODUCTS_NOT_CONFIRMED";

        /// <summary>
        /// The stored key text is SITES_PENDING, which differs from the property name.
        /// </summary>
        public static string PendingRegistrations { get; set; } = "SITES_PENDING";


        public static string AppCultureInfo { get; set; } = "APP_CULTURE_INFO";

        public static string AddedEmails { get; set; } = "ADDED_EMAILS";

        public static string FavoritesSites { get; set; } = "FAVORITES_SITES";

        public static string FavoritesProducts { get; set; } = "FAVORITES_PRODUCTS";

        //Settings
        public static string UserSettings_Phone { get; set; } = "USER_SETTINGS_PHONE";

        public static string UserSettings_Country { get; set; } = "USER_SETTINGS_COUNTRY";

        public static string UserSettings_Name { get; set; } = "USER_SETTINGS_NAME";

        public static string UserSettings_Surname { get; set; } = "USER_SETTINGS_SURNAME";

        /// <summary>
        /// SettingsService compares prefKey with this exact literal to skip the environment suffix,
        /// so this value and that literal must match.
        /// </summary>
        public static string UserSettings_Enviroment { get; set; } = "USER_SETTINGS_ENVIROMENT";


        public static string ProductComments { get; set; } = "PRODUCT_COMMENTS";

        public static string DownloadedFiles { get; set; } = "DOWNLOADED_FILES";


        public static string SpecialTools { get; set; } = "SPECIAL_TOOLS";

        //Drafts

        public static string ProductInternalDrafts { get; set; } = "PRODUCT_INTERNAL_DRAFTS";

        public static string ProductDrafts { get; set; } = "PRODUCT_DRAFTS";



        public static string ProductInternalOffline { get; set; } = "PRODUCT_INTERNAL_OFFLINE";

        public static string ProductOffline { get; set; } = "PRODUCT_OFFLINE";



        public static string SiteExternalOffline { get; set; } = "SITE_EXTERNAL_OFFLINE";

        public static string SiteInternalOffline { get; set; } = "SITE_INTERNAL_OFFLINE";
    }
}
