/*
 * Holds the reply of an add-comment call as read by Newtonsoft.Json, with each property bound to
 * the JSON key in its attribute and every field, Code included, kept as a plain string.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class AddCommentInternalOutput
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
