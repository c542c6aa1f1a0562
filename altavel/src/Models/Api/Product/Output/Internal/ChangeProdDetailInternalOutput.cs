/*
 * Holds the reply to a product-detail change, made only of the shared status strings, each bound
 * to the JSON key of the same name.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class ChangeProdDetailInternalOutput
    {
        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        [JsonProperty("Status")]
        public String Status { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("Code")]
        public String Code { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }
    }
}
