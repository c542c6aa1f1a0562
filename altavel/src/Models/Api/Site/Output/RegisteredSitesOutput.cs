/*
 * Maps the list of registered sites: status text fields and Items, one RegisteredSite per entry
 * with its customer, site, type, status and user fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class RegisteredSitesOutput
    {
        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// Status is a plain string here, not the enum used by other replies, so any check on it
        /// compares text.
        /// </summary>
        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Items")]
        public IList<RegisteredSite> Items { get; set; }

        public class RegisteredSite
        {
            [JsonProperty("Country")]
            public string Country { get; set; }

            [JsonProperty("CustomerName")]
            public string CustomerName { get; set; }

            [JsonProperty("SiteId")]
            public string SiteId { get; set; }

            [JsonProperty("SiteName")]
            public string SiteName { get; set; }

            [JsonProperty("SiteType")]
            public string SiteType { get; set; }

            /// <summary>
            /// SreID reads the JSON key SreId; only the C# spelling differs.
            /// </summary>
            [JsonProperty("SreId")]
            public string SreID { get; set; }

            /// <summary>
            /// Each site's own Status string, separate from the Status of the reply as a whole.
            /// </summary>
            [JsonProperty("Status")]
            public string Status { get; set; }

            [JsonProperty("UserName")]
            public string UserName { get; set; }
        }
    }
}
