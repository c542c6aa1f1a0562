/*
 * Holds the camelCase JSON fields for registering a product at the site given by siteId. Every
 * value is a string, bound through Newtonsoft's JsonProperty names.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Input
{
    public class RegisterProductInput
    {
        [JsonProperty("siteId")]
        public string SiteId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("cid")]
        public string CID { get; set; }

        [JsonProperty("customerTag")]
        public string CustomerTag { get; set; }

        /// <summary>
        /// The key is "Comment" with a capital C, matching RegisterProductAndSiteInput; on reading,
        /// Newtonsoft's case-insensitive fallback also accepts "comment".
        /// </summary>
        [JsonProperty("Comment")]
        public string Comment { get; set; }

        [JsonProperty("manufacturingDate")]
        public string ManufacturingDate { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }
    }
}
