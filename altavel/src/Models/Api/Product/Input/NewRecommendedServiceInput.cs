/*
 * Carries the camelCase JSON fields for creating a recommended service. Newtonsoft binds each key
 * to the property beside it, and every value is a string.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Input
{
    public class NewRecommendedServiceInput
    {
        [JsonProperty("siteId")]
        public string SiteId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("notifyEmail")]
        public string NotifyEmailAddress { get; set; }

        /// <summary>
        /// The key "matId" binds to InstallationId, so the JSON name and the C# name differ here.
        /// </summary>
        [JsonProperty("matId")]
        public string InstallationId { get; set; }

        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("format")]
        public string ServiceFormat { get; set; }
    }
}
