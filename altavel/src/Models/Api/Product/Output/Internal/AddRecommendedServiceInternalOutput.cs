/*
 * Carries the result of adding a recommended service: a numeric Item next to the shared status
 * strings, which Newtonsoft.Json fills from the JSON keys named in the attributes.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class AddRecommendedServiceInternalOutput
    {
        /// <summary>
        /// Int32, so a reply without this key leaves 0, while an explicit JSON null fails
        /// deserialization.
        /// </summary>
        [JsonProperty("Item")]
        public int Item { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; } = null;

        [JsonProperty("Code")]
        public string Code { get; set; } = null;

        [JsonProperty("CodeText")]
        public string CodeText { get; set; } = null;
    }
}
