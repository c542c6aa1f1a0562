/*
 * Holds the reply to registering a product together with a site: the integer MatId and SiteId, a
 * registration status, and the shared status strings.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output
{
    public class RegisterProductAndSiteOutput
    {
        /// <summary>
        /// MatId and SiteId are Int32, so a reply without them leaves 0, while an explicit JSON
        /// null fails deserialization.
        /// </summary>
        [JsonProperty("MatId")]
        public Int32 MatId { get; set; }

        [JsonProperty("SiteId")]
        public Int32 SiteId { get; set; }

        [JsonProperty("RegistrationStatus")]
        public String RegistrationStatus { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        [JsonProperty("Status")]
        public String Status { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("Code")]
        public String Code { get; set; }
    }
}
