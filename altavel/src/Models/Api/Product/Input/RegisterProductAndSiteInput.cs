/*
 * Holds the JSON fields for registering a product. It repeats every key of RegisterProductInput
 * and adds the site fields in the Register Site region. The class does not inherit from
 * RegisterProductInput, so a product field added to one class must also be added to the other for
 * the two payloads to stay alike. All values are strings, and any key absent from the JSON leaves
 * its property null.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Input
{
    public class RegisterProductAndSiteInput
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
        /// The key is "Comment" with a capital C, unlike its camelCase neighbours. It is written
        /// out in that form, and on reading Newtonsoft also accepts "comment" through its
        /// case-insensitive fallback.
        /// </summary>
        [JsonProperty("Comment")]
        public string Comment { get; set; }

        [JsonProperty("manufacturingDate")]
        public string ManufacturingDate { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        #region Register Site

        [JsonProperty("siteCity")]
        public string SiteCity { get; set; }

        [JsonProperty("siteZipCode")]
        public string SiteZipCode { get; set; }

        [JsonProperty("siteRegion")]
        public string SiteRegion { get; set; }

        [JsonProperty("siteAddress")]
        public string SiteAddress { get; set; }

        [JsonProperty("siteCountry")]
        public string SiteCountry { get; set; }

        /// <summary>
        /// Both coordinates are strings, so no numeric parsing or range check (for example,
        /// latitude between -90 and 90) happens during deserialization.
        /// </summary>
        [JsonProperty("siteLatitude")]
        public string SiteLatitude { get; set; }

        [JsonProperty("siteLongitude")]
        public string SiteLongitude { get; set; }

        [JsonProperty("siteName")]
        public string SiteName { get; set; }

        [JsonProperty("sreId")]
        public string SreId { get; set; }

        #endregion
    }
}
