/*
 * Request body for the site statistics calls, naming the site IDs, a month count and the category
 * IDs to include.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Input
{
    public class StatisticsInput
    {
        [JsonProperty("SiteIDs")]
        public IList<string> SiteIDs { get; set; }

        [JsonProperty("Months")]
        public int Months { get; set; }

        [JsonProperty("CategoryIDs")]
        public IList<string> CategoryIDs { get; set; }
    }
}
