/*
 * Bundles what an external product's screen shows offline: its site id, details, status,
 * recommended services, service events, documents, technical details and issues, all held in one
 * object.
 */
using System.Collections.Generic;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Models.Api.Site.Output;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// An external product saved for offline use, with what its screen shows.
    /// </summary>
    public class ProductDraftExternalDetails
    {
        public string SiteServisId { get; set; }

        public ProductDetailsOutput.ProductDetails ProductDetails { get; set; }

        public string ProductStatus { get; set; }

        public IList<RecommendedServiceOutput.RecommendedService> RecommendedService { get; set; }

        public IList<ServiceEventOutput.ServiceEvent> ServiceEvent { get; set; }

        public IList<DocumentOutput.Document> Documents { get; set; }

        /// <summary>
        /// TechnicalDetails has the same element type as in ProductDraftDetails, so internal and
        /// external drafts share that shape.
        /// </summary>
        public IList<TechnicalDetailsOutput.TechnicalDetails> TechnicalDetails { get; set; }

        public IssueOutput ProductIssues { get; set; }
    }
}
