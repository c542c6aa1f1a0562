/*
 * Fetches and registers sites, searches nearby sites, manages favourites, and loads per-site
 * documents, details, locations, privileges and dashboard statistics. Every method builds a
 * request for the injected IRestService, either a relative route with values placed in the path or
 * query, or a JSON or form-encoded body. It then casts the response Object to a typed output,
 * usually returning the whole object or its Items list. A missing response or Object always gives
 * null. SearchSiteInternal also maps search hits into the same model that the nearby-sites call
 * returns, so both can feed the same consumers.
 */
using altavel.Models;
using altavel.Models.Api.Site.Output;
using altavel.Models.Cloud;
using altavel.Services.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using altavel.Services.Interfaces.Api;
using altavel.Models.Api.Site.Output.Internal;
using System.Collections.Generic;
using System.Net.Http;
using System;
using altavel.Services.Implementations.Api.Base;
using altavel.Models.Api.Site.Input;
using Newtonsoft.Json;
using System.Text;
using System.Linq;

namespace altavel.Services.Implementations.Api
{
    public class SiteService : BaseService, ISiteService
    {
        private readonly IRestService _restService;

        public SiteService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<SitesTypesOutput> GetIndustryUsages()
        {
            // No parameters are sent, and the whole deserialized list of site types is returned.
            Response response = await _restService.GetResponse<SitesTypesOutput>("servis-sites-types");
            if (response != null && response.Object != null) return (SitesTypesOutput)response.Object;
            return null;
        }

        public async Task<SiteStatusesInternalOutput> GetStatusesInternal(string email, int[] ids)
        {
            // The ids go as a JSON array in the body, for example {1, 2} becomes [1,2]. The email
            // argument does not appear in the request.
            var content = new StringContent(JsonConvert.SerializeObject(ids), Encoding.UTF8, "application/json");
            Response response = await _restService.PostResponse<SiteStatusesInternalOutput>("myib-site-registration-post-statuses", 20000, true, content);
            if (response != null && response.Object != null) return (SiteStatusesInternalOutput)response.Object;
            return null;
        }

        public async Task<SiteStatusInternalOutput> GetSiteStatusInternal(string email, string registrationId)
        {
            // The query is appended as is, so its "&" and "=" separate the format and lang
            // parameters.
            string paramString = $"format=JSON&lang=EN";
            // The registration id goes into the path as given, with no escaping.
            Response response = await _restService.GetResponse<SiteStatusInternalOutput>($"servisws/Site/Status/{registrationId}?{paramString}");
            if (response != null && response.Object != null) return (SiteStatusInternalOutput)response.Object;
            return null;
        }

        public async Task<RegisterSiteInternalOutput> RegisterSiteInternal(string email, string name, string country, string region, string city, 
            string address, string postalCode, string latitude, string longitude, string operatorName, string owner, string industryUsage, string comment)
        {
            // A comma decimal separator is turned into a dot so the coordinates keep one format,
            // for example "46,05" becomes "46.05". Null or empty values pass through unchanged.
            if (!string.IsNullOrEmpty(latitude) && latitude.Contains(",")) latitude = latitude.Replace(',', '.');
            if (!string.IsNullOrEmpty(longitude) && longitude.Contains(",")) longitude = longitude.Replace(',', '.');
            var dict = new Dictionary<string, string>
            {
                { "name", name },
                { "email", email },
                { "country", country },
                { "region", region },
                { "city", city },
                { "address", address },
                { "postalCode", postalCode },
                { "latitude", latitude },
                { "longitude", longitude },
                { "operator", operatorName },
                { "owner", owner },
                { "industryUsage", industryUsage },
                { "comment", comment }
            };
            var formContent = new FormUrlEncodedContent(dict);
            // The form is read back to a string and rewrapped so the body carries an explicit
            // UTF-8 charset with the form media type. The email is sent both in this body and in
            // the query string.
            var content = new StringContent(await formContent.ReadAsStringAsync(), Encoding.UTF8, "application/x-www-form-urlencoded");
            Response response = await _restService.PostResponse<RegisterSiteInternalOutput>($"site-site-registration?url=/?email={EscapeInner(email)}", 20000, true, content);
            if (response != null && response.Object != null) return (RegisterSiteInternalOutput)response.Object;
            return null;
        }

        public async Task<List<NearbySitesInternalOutput.SiteModelInternal>> SearchSiteInternal(string text, double latitude, double longitude, string email)
        {
            var parameters = new Dictionary<string, string>
            {
                { "text", text },
                { "latitude", latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "longitude", longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };
            var formContent = new FormUrlEncodedContent(parameters);
            var content = new StringContent(await formContent.ReadAsStringAsync(), Encoding.UTF8, "application/x-www-form-urlencoded");
            Response response = await _restService.PostResponse<SearchSiteInternalOutput>($"myib-route?url=/Site.svc/search?email={EscapeInner(email)}", 20000, true, content, false, false, false, null, true);
            if (response != null && response.Object != null)
            {
                var searchResult = (SearchSiteInternalOutput)response.Object;
                var models = new List<NearbySitesInternalOutput.SiteModelInternal>();
                // Each hit is copied field by field into the model the nearby-sites call uses. An
                // empty Items list yields an empty list, not null.
                foreach (SearchSiteInternalOutput.FoundSiteInternal site in searchResult.Items)
                {
                    var model = new NearbySitesInternalOutput.SiteModelInternal
                    {
                        SiteName = site.Name,
                        SiteAddress = site.Address,
                        ServisID = site.ServisID,
                        CountryCode = site.CountryCode,
                        ZipCode = site.ZipCode,
                        Latitude = site.Latitude,
                        Longitude = site.Longitude,
                        City = site.CityName,
                        Region = site.RegionName,
                        SiteType = site.SiteType,
                        IsApproved = site.IsApproved
                    };
                    var formatProvider = new System.Globalization.NumberFormatInfo();
                    formatProvider.NumberDecimalSeparator = ".";
                    double distance = Convert.ToDouble(site.Distance, formatProvider);
                    model.Distance = distance / 1000;
                    models.Add(model);
                }
                return models;
            }
            return null;
        }

        public async Task<NearbySitesInternalOutput> GetNearbySitesInternal(double latitude, double longitude, int startRow, int rows, int distance = 100)
        {
            // The entire query, including its & and = separators, is percent-escaped so it travels
            // as the single value of the url parameter. For example, latitude=46.05&longitude=14.5
            // becomes latitude%3D46.05%26longitude%3D14.5.
            string paramString = Uri.EscapeDataString($"latitude={latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}&" + 
                $"longitude={longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}&start_row={startRow}&rows={rows}&distance={distance}");
            Response response = await _restService.GetResponse<NearbySitesInternalOutput>($"servis-smartsensor-site-nearbysites?url=/?{paramString}");
            // This only writes a console line when the raw message contains that text. It does not
            // change the result, which still depends on Object alone.
            if (response?.HttpResponse?.ResponseMsg != null && response.HttpResponse.ResponseMsg.Contains("No pipe with the name")) System.Console.WriteLine("NO PIPE");
            if (response != null && response.Object != null) return (NearbySitesInternalOutput)response.Object;
            return null;
        }

        public async Task<SiteDetailsInternalOutput> GetSiteDetailsInternal(string siteId, string email)
        {
            // The site id goes into the path and the email through EscapeInner into the query, as
            // in the other myib-route calls below.
            Response response = await _restService.GetResponse<SiteDetailsInternalOutput>($"myib-route?url=/Site.svc/details/{siteId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (SiteDetailsInternalOutput)response.Object;
            return null;
        }

        public async Task<FavoritesSitesInternalOutput> GetFavoritesInternal(string email)
        {
            Response response = await _restService.GetResponse<FavoritesSitesInternalOutput>($"myib-route?url=/Site.svc/favourites?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (FavoritesSitesInternalOutput)response.Object;
            return null;
        }

        public async Task<altavel.Models.Api.Base.Response> DeleteSiteFromFavoritesInternal(string siteId, string email)
        {
            // Removing a favourite is a GET to a path that carries the site id. The generic base
            // response is returned so the caller can inspect its status.
            Response response = await _restService.GetResponse<altavel.Models.Api.Base.Response>($"myib-route?url=/Site.svc/favourite/delete/{siteId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (altavel.Models.Api.Base.Response)response.Object;
            return null;
        }

        public async Task<altavel.Models.Api.Base.Response> AddSiteToFavoritesInternal(string siteId, string email)
        {
            // Adding a favourite mirrors the delete call with the add path segment.
            Response response = await _restService.GetResponse<altavel.Models.Api.Base.Response>($"myib-route?url=/Site.svc/favourite/add/{siteId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (altavel.Models.Api.Base.Response)response.Object;
            return null;
        }

        public async Task<StatisticsSiteInternalOutput> GetSiteStatsInternal(string siteId, string email)
        {
            Response response = await _restService.GetResponse<StatisticsSiteInternalOutput>($"myib-route?url=/Site.svc/statistics/{siteId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (StatisticsSiteInternalOutput)response.Object;
            return null;
        }

        public async Task<IList<SiteOutput.Site>> GetSitesPerUser()
        {
            Response response = await _restService.GetResponse<SiteOutput>("sites-app");
            // Only the Items list of the wrapper is returned, and the wrapper itself is dropped.
            if (response != null && response.Object != null) return ((SiteOutput)response.Object).Items;
            return null;
        }

        public async Task<IList<DocumentOutput.Document>> GetDocumentsPerSite(string servisId)
        {
            // The url value is the percent-escaped form of /?siteId= followed by the id. The id
            // itself is appended as given.
            Response response = await _restService.GetResponse<DocumentOutput>($"site-attachments?url=%2F%3FsiteId%3D{servisId}");
            if (response != null && response.Object != null) return ((DocumentOutput)response.Object).Items;
            return null;
        }

        public async Task<SiteDetailsOutput.SiteDetails> GetSiteDetails(string siteId)
        {
            Response response = await _restService.GetResponse<SiteDetailsOutput>($"site-app?url=%2F%3FsiteId%3D{siteId}");
            if (response != null && response.Object != null)
            {
                var output = (SiteDetailsOutput)response.Object;
                // A details answer is used only when it holds exactly one site. Zero or several
                // items give null.
                if (output.Items.Count == 1) return output.Items[0];
            }
            return null;
        }

        public async Task<LocationsOutput.Location> GetLocationsPerSite(string servisId)
        {
            Response response = await _restService.GetResponse<LocationsOutput>($"servis-locations?url={servisId}");
            // Only LocationInfo is returned, and the id is passed directly as the url value.
            if (response != null && response.Object != null) return ((LocationsOutput)response.Object).LocationInfo;
            return null;
        }

        public async Task<WarrantyStatisticsOutput> GetWarrantyStatistics(string servisID, int months)
        {
            // Each dashboard call sends a single site id, an empty category list and the month
            // count as JSON. The remaining PostResponse arguments keep their defaults.
            var content = new StringContent(JsonConvert.SerializeObject(new StatisticsInput{SiteIDs = new List<string>{servisID}, CategoryIDs = new List<string>(), Months = months}), Encoding.UTF8, "application/json");
            Response  response = await _restService.PostResponse<WarrantyStatisticsOutput>("servis/Dashboard/warrantyStatistics",  content: content);
            if (response != null && response.Object != null) return (WarrantyStatisticsOutput)response.Object;
            return null;
        }

        public async Task<NextServicesStatisticsOutput> GetNextServicesStatistics(string servisID, int months)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new StatisticsInput { SiteIDs = new List<string> { servisID }, CategoryIDs = new List<string>(), Months = months }), Encoding.UTF8, "application/json");
            Response response = await _restService.PostResponse<NextServicesStatisticsOutput>("servis/Dashboard/nextServices", content: content);
            if (response != null && response.Object != null) return (NextServicesStatisticsOutput)response.Object;
            return null;
        }

        public async Task<LifecyclesStatisticsOutput> GetLifecyclesStatistics(string servisID, int months)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new StatisticsInput { SiteIDs = new List<string> { servisID }, CategoryIDs = new List<string>(), Months = months }), Encoding.UTF8, "application/json");
            Response response = await _restService.PostResponse<LifecyclesStatisticsOutput>("servis/Dashboard/lifecycles", content: content);
            if (response != null && response.Object != null) return (LifecyclesStatisticsOutput)response.Object;
            return null;
        }

        public async Task<ContractStatisticsOutput> GetContractStatistics(string servisID)
        {
            // Unlike the other dashboard calls, Months is not set here, so it keeps whatever
            // default StatisticsInput gives it.
            var content = new StringContent(JsonConvert.SerializeObject(new StatisticsInput { SiteIDs = new List<string> { servisID }, CategoryIDs = new List<string>() }), Encoding.UTF8, "application/json");
            Response response = await _restService.PostResponse<ContractStatisticsOutput>("servis/Dashboard/contractStatistics", content: content);
            if (response != null && response.Object != null) return (ContractStatisticsOutput)response.Object;
            return null;
        }

        public async Task<LastServicesStatisticsOutput> GetLastServicesStatistics(string servisID, int months)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new StatisticsInput { SiteIDs = new List<string> { servisID }, CategoryIDs = new List<string>(), Months = months }), Encoding.UTF8, "application/json");
            Response response = await _restService.PostResponse<LastServicesStatisticsOutput>("servis/Dashboard/lastServices", content: content);
            if (response != null && response.Object != null) return (LastServicesStatisticsOutput)response.Object;
            return null;
        }

        public async Task<IList<RegisteredSitesOutput.RegisteredSite>> GetRegisteredSitesPerUser()
        {
            Response response = await _restService.GetResponse<RegisteredSitesOutput>("servis-listOfRegisteredSites");
            if (response != null && response.Object != null) return ((RegisteredSitesOutput)response.Object).Items;
            return null;
        }

        public async Task<IList<UserPrivilegesForSiteOutput.Privilege>> GetUserPrivilegesForSite(string siteId)
        {
            // This is the only call in this class that passes 10000 to GetResponse instead of
            // leaving that argument at its default.
            Response response = await _restService.GetResponse<UserPrivilegesForSiteOutput>($"servis/User/UserPrivilegesForSite?url=/?siteId={siteId}", 10000);
            if (response != null && response.Object != null) return ((UserPrivilegesForSiteOutput)response.Object).Items;
            return null;
        }
    }
}
