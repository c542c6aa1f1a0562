/*
 * Carries the camelCase JSON fields for a new service event. It has the same shape as
 * NewRecommendedServiceInput, except that "shortDescription" replaces "description" and an
 * "orderNumber" field is added.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Input
{
    public class NewServiceEventInput
    {
        [JsonProperty("siteId")]
        public string SiteId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("shortDescription")]
        public string ShortDescription { get; set; }

        [JsonProperty("notifyEmail")]
        public string NotifyEmailAddress { get; set; }

        /// <summary>
        /// The key "matId" binds to InstallationId, so the JSON name and the C# name differ here.
        /// </summary>
        [JsonProperty("matId")]
        public string InstallationId { get; set; }

        /// <summary>
        /// The service date stays a string, so its format is not checked when the payload is read.
        /// </summary>
        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("format")]
        public string ServiceFormat { get; set; }
    }
}
