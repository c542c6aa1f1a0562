/*
 * Carries the result of adding a service event, with a numeric Item and the shared status strings,
 * each read from the JSON key named in its attribute.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class AddServiceEventInternalOutput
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
