/*
 * Declares the asynchronous contract for product, installation and service-event operations,
 * extending the shared base service contract. Most members whose names end in Internal take an
 * email together with an installation, site or event id and return a dedicated output type. The
 * remaining members take input models, servis ids or string paging values and return output
 * models, lists or a string. Every member returns a Task, and the interface itself holds no state
 * and sets no required order of calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using altavel.Models.Api.Base;
using altavel.Models.Api.CheckIssues.Output;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using static altavel.Models.Api.Site.Output.DocumentOutput;
using altavel.Services.Interfaces.Api.Base;
using Object = System.Object;

namespace altavel.Services.Interfaces.Api
{
    /// <summary>
    /// Implementations must also provide every member inherited from IBaseService.
    /// </summary>
    public interface IProductService : IBaseService
    {
        Task<ChangeProdDetailInternalOutput> ChangeCustomerTagInternal(string email, string installationId, string customerTag);
        Task<ChangeProdDetailInternalOutput> ChangeDescriptionInternal(string email, string installationId, string description);
        /// <summary>
        /// The manufacturing date is passed as a string, so any date parsing or validation happens
        /// in the implementation.
        /// </summary>
        Task<ChangeProdDetailInternalOutput> ChangeManufacturingDateInternal(string email, string installationId, string manDate);
        Task<Response> RemoveHorizontalCoordinatesInternal(string email, string installationId);
        /// <summary>
        /// Here email comes before the coordinates and installationId comes last, unlike the
        /// neighbouring methods where installationId follows email, so positional callers must take
        /// care with the order.
        /// </summary>
        Task<Response> ChangeHorizontalCoordinatesInternal(string email, string latitude, string longitude, string installationId);
        /// <summary>
        /// Unlike the other Internal methods, this one takes no email, and both price and hours are
        /// passed as strings.
        /// </summary>
        Task<AddRecommendedServiceInternalOutput> AddRecommendedServiceInternal(string id, string date, string serviceType, string comment, string[] notifyEmails, bool isForCase, string manualPrice, string manualHours);

        /// <summary>
        /// The trailing parameters default to empty strings, so callers may omit them but must keep
        /// their positional order when passing only some.
        /// </summary>
        Task<AddServiceEventInternalOutput> AddServiceEventInternal(string id, string email, string date, string serviceTypeCode, string paymentCode, string serviceEngineerId, string problemTypeCode,
            string orderNumber = "", string serviceHours = "", string description = "", string report = "");

        Task<ChangeProdDetailInternalOutput> ChangeStatusInternal(string email, string installationId, string statusCode);
        Task<CommentsInternalOutput> GetCommentsInternal(string email, string installationId);
        Task<AddCommentInternalOutput> AddCommentInternal(string email, string installationId, string comment);

        Task<ServiceTypesInternalOutput> GetServiceTypesInternal(string cid, string email);
        /// <summary>
        /// The parameter name onlyVeryfied differs in spelling from onlyVerified below, and named
        /// arguments must use each spelling exactly as written.
        /// </summary>
        Task<CategoriesInternalOutput> GetCategoriesInternal(string productGroup, bool onlyVeryfied, string email);
        Task<ProductGroupsInternalOutput> GetProductGroupsInternal(bool onlyVerified, string email);

        /// <summary>
        /// Coordinates here are nullable doubles, whereas ChangeHorizontalCoordinatesInternal takes
        /// them as strings, and the four trailing fields default to empty strings.
        /// </summary>
        Task<AddInstallationInternalOutput> AddInstallationInternal(string email, string siteId, string cid, string comDate, string manDate, string serialNumber,
            double? latitude, double? longitude, double? altitude, string pg = "", string cc = "", string status = "", string description = "");

        Task<ProductLookupInternalOutput> ProductLookupInternal(string keyword, string email);
        Task<FavoritesProductsInternalOutput> GetFavoritesInternal(string email);

        /// <summary>
        /// The argument order here is installationId, siteId, email, while
        /// RelocateProductToSiteInternal expects email, installationId, siteId.
        /// </summary>
        Task<RegisterInstallationOnSiteInternalOutput> RegisterInstallationOnSiteInternal(string installationId, string siteId, string email,
            string comment = "");

        Task<Response> RelocateProductToSiteInternal(string email, string installationId, string siteId, string reason = "");
        Task<SearchProductInternalOutput> SearchProductBySerialInternal(string serialNumber, string email);
        Task<ServiceEventDetailsInternalOutput> GetServiceEventDetailsInternal(string serviceEventId, string email);

        /// <summary>
        /// With startRow and rows omitted, the call asks for startRow 1 and 15 rows, and the empty
        /// type and date strings are the defaults when no filter is given.
        /// </summary>
        Task<ServiceEventInternalOutput> GetServiceEventsInternal(string email, string installationId,
            int startRow = 1, int rows = 15, string type = "", string minPlannedDate = "");

        Task<RecommendedServiceDetailsInternalOutput> GetRecommendedServiceDetailsInternal(string recommendedServiceId, string email);

        Task<RecommendedServiceInternalOutput> GetRecommendedServicesInternal(string email, string installationId,
            int startRow = 1, int rows = 15, string status = "", string type = "", string minPlannedDate = "");

        /// <summary>
        /// These three methods take installationId before email, the reverse of most methods above.
        /// </summary>
        Task<ProductDetailsInternalOutput> GetProductDetailsInternal(string installationId, string email);
        Task<Response> DeleteProductFromFavoritesInternal(string installationId, string email);
        Task<Response> AddProductToFavoritesInternal(string installationId, string email);

        /// <summary>
        /// Paging defaults match the service-event lists (startRow 1, 15 rows), and favoritesOnly
        /// defaults to false.
        /// </summary>
        Task<ProductInternalOutput> FindProductsPerSiteInternal(string email, string siteId,
            int startRow = 1, int rows = 15, string serialNumber = "", string categoryCodes = "",
            string cids = "", string productGroups = "", bool favoritesOnly = false);

        /// <summary>
        /// This method defaults to 20 rows, unlike the 15 used by the other paged Internal methods.
        /// </summary>
        Task<GetSubinstallationsOutput> GetSubinstallations(string objectId, string email, int startRow = 1, int rows = 20);

        Task<CheckProductIssuesOutput> CheckProductIssues(string data);
        Task<RegisterProductOutput> RegisterProduct(RegisterProductInput productInput);
        Task<RegisterProductAndSiteOutput> RegisterProductAndSite(RegisterProductAndSiteInput productandSiteInput);
        Task<SearchProductInFCBySerialNumberOutput> SearchProductBySerialNumber(string SerialNumber);
        /// <summary>
        /// Here page and pageSize are strings, unlike the integer startRow and rows of the Internal
        /// methods.
        /// </summary>
        Task<ProductOutput> GetProductsPerUser(string email, string page, string pageSize);
        Task<ProductOutput> SearchProductsPerUser(string email, string query, string page, string pageSize);
        Task<IList<Document>> GetDocumentsPerProduct(string servisId);
        Task<IList<AgreementsOutput.Agreement>> GetAgreementsPerProduct(string productServisId);
        Task<ProductOutput> GetProductsPerSite(string servisId, string email, string page, string pageSize);
        Task<ProductDetailsOutput.ProductDetails> GetProductDetails(string productServisId);
        Task<IList<TechnicalDetailsOutput.TechnicalDetails>> GetTechnicalDetails(string productServisId);
        Task<String> GetStatusPerProduct(string productServisId, string email);
        Task<IList<ServiceEventOutput.ServiceEvent>> GetServiceEventsPerProduct(string servisId);
        Task<IList<RecommendedServiceOutput.RecommendedService>> GetRecommendedServicesPerProduct(string servisId);
        Task<NewRecommendedServiceOutput> RegisterRecommendedService(NewRecommendedServiceInput serviceInput);
        Task<NewServiceEventOutput> RegisterServiceEvent(NewServiceEventInput serviceInput);
        Task<ProductOutput> SearchProductsPerSite(string servisId, string email, string query, string page, string pageSize);
        Task<RegisteredProductsOutput> GetRegisteredProducts(string page, string pageSize);
        Task<IList<ProductCategoriesOutput.ProductCategory>> GetProductCategories();
        /// <summary>
        /// This returns the same element type as GetProductCategories but takes no arguments to
        /// tell the two apart.
        /// </summary>
        Task<IList<ProductCategoriesOutput.ProductCategory>> GetAllowedCategories();
    }
}
