/*
 * Models a list of service types as Key/Value string pairs, along with the usual status fields.
 * Here Status is a plain string rather than an enum, so the status arrives as text and any value
 * is accepted.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class ServiceTypesInternalOutput
    {
        [JsonProperty("Items")]
        public List<ServiceType> Items { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        /// <summary>
        /// Each entry is one Key/Value pair. Because nothing here builds a dictionary, duplicate
        /// keys are kept as separate list items.
        /// </summary>
        public class ServiceType
        {
            [JsonProperty("Key")]
            public string Key { get; set; }

            [JsonProperty("Value")]
            public string Value { get; set; }
        }
    }
}
