using System.Collections.Generic;
using System.Threading.Tasks;
using altavel.Services.Interfaces.Api.Base;
using altavel.Models.Api.Base;
using altavel.Models.Api.Site.Output;
using altavel.Models.Api.Site.Output.Internal;

namespace altavel.Services.Interfaces.Api
{
    public interface ISiteService : IBaseService
    {


        Task<SitesTypesOutput> GetIndustryUsages();
        /// <summary>
        /// Looks up the statuses of several sites at once by numeric id, whereas
        /// GetSiteStatusInternal takes a single registration id string.
        /// </summary>
        Task<SiteStatusesInternalOutput> GetStatusesInternal(string email, int[] ids);
        Task<SiteStatusInternalOutput> GetSiteStatusInternal(string email, string registrationId);
        /// <summary>
        /// Coordinates are passed as strings here, whereas the nearby and search calls take them as
        /// doubles.
        /// </summary>
        Task<RegisterSiteInternalOutput> RegisterSiteInternal(string email,
            string name,
            string country,
            string region,
            string city,
            string address,
            string postalCode,
            string latitude,
            string longitude,
            string operatorName,
            string owner,
            string industryUsage,
            string comment);


        /// <summary>
        /// Unlike the other Internal site calls, this returns a bare list instead of an output
        /// wrapper.
        /// </summary>
        Task<List<NearbySitesInternalOutput.SiteModelInternal>> SearchSiteInternal(string text,
            double latitude,
            double longitude,
            string email);
        
        /// <summary>
        /// distance defaults to 100 when omitted; startRow and rows page through the results.
        /// </summary>
        Task<NearbySitesInternalOutput> GetNearbySitesInternal(double latitude,
            double longitude,
            int startRow,
            int rows,
            int distance = 100);

        Task<SiteDetailsInternalOutput> GetSiteDetailsInternal(string siteId, string email);

        Task<FavoritesSitesInternalOutput> GetFavoritesInternal(string email);
        /// <summary>
        /// Favourite add and remove return only the generic Response, with no site data.
        /// </summary>
        Task<Response> DeleteSiteFromFavoritesInternal(string siteId, string email);
        Task<Response> AddSiteToFavoritesInternal(string siteId, string email);
        Task<StatisticsSiteInternalOutput> GetSiteStatsInternal(string siteId, string email);

        
        /// <summary>
        /// The calls without an Internal suffix take no email, so the user comes from elsewhere,
        /// not from a parameter.
        /// </summary>
        Task<IList<SiteOutput.Site>> GetSitesPerUser();

        /// <summary>
        /// Documents and locations are keyed by servisId, while details and privileges are keyed by
        /// siteId.
        /// </summary>
        Task<IList<DocumentOutput.Document>> GetDocumentsPerSite(string servisId);

        Task<SiteDetailsOutput.SiteDetails> GetSiteDetails(string siteId);

        Task<LocationsOutput.Location> GetLocationsPerSite(string servisId);

        Task<IList<RegisteredSitesOutput.RegisteredSite>> GetRegisteredSitesPerUser();

        Task<IList<UserPrivilegesForSiteOutput.Privilege>> GetUserPrivilegesForSite(string siteId);


        /// <summary>
        /// Warranty statistics for given number of months.
        /// </summary>
        /// <param name="servisID">ServisID</param>
        /// <param name="months">Number of months</param>
        /// <returns>List of statistics per months</returns>
        Task<WarrantyStatisticsOutput> GetWarrantyStatistics(string servisID,
            int months);

        /// <summary>
        /// Next services statistics for given number of months.
        /// </summary>
        /// <param name="servisID">ServisID</param>
        /// <param name="months">Number of months</param>
        /// <returns>List of statistics per months</returns>
        Task<NextServicesStatisticsOutput> GetNextServicesStatistics(string servisID,
            int months);


        /// <summary>
        /// Get life cycle statistics.
        /// </summary>
        /// <param name="servisID">ServisID</param>
        /// <param name="months">Number of months</param>
        /// <returns>List with statistics</returns>
        Task<LifecyclesStatisticsOutput> GetLifecyclesStatistics(string servisID, int months);



        /// <summary>
        /// Get Contract statistics
        /// </summary>
        /// <param name="servisID">ServisID</param>
        Task<ContractStatisticsOutput> GetContractStatistics(string servisID);



        /// <summary>
        /// Last services statistics.
        /// </summary>
        /// <param name="servisID">ServisID</param>
        /// <param name="months">Months</param>
        Task<LastServicesStatisticsOutput> GetLastServicesStatistics(string servisID, int months);
    }
}
