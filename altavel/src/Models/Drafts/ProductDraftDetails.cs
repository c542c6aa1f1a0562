using System.Collections.Generic;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.ReportIssue.Output;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// An internal product saved for offline use, with what its screen shows.
    /// </summary>
    public class ProductDraftDetails
    {
        public string SiteServisId { get; set; }

        public ProductDetailsInternalOutput ProductDetails { get; set; }

        public CommentsInternalOutput ProductComments { get; set; }

        public IList<TechnicalDetailsOutput.TechnicalDetails> TechnicalDetails { get; set; }

        public IssueOutput ProductIssues { get; set; }
    }
}
