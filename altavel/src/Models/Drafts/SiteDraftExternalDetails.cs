/*
 * Holds an external site for offline use: its details, map location, documents and dashboard
 * statistics, plus the drafts of its products, so one object carries the site and everything under
 * it.
 */
using System.Collections.Generic;
using altavel.Models.Api.Site.Output;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// An external site saved for offline use.
    /// </summary>
    public class SiteDraftExternalDetails
    {
        public SiteDetailsOutput.SiteDetails SiteDetails { get; set; }

        public LocationsOutput.Location Location { get; set; }

        public IList<DocumentOutput.Document> Document { get; set; }

        public SiteExternalStats SiteExternalStats { get; set; }

        public List<ProductDraftExternalDetails> ProductsDraftExternalList { get; set; }
    }
}
