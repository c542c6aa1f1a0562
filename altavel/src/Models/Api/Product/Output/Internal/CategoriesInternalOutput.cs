/*
 * Receives a category list: the shared status strings plus Items, a list of code and name pairs
 * that Newtonsoft.Json builds from the JSON array under the Items key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class CategoriesInternalOutput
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

        /// <summary>
        /// Stays null when the reply has no Items key, so callers must handle that case as well as
        /// an empty list.
        /// </summary>
        [JsonProperty("Items")]
        public List<Category> Items { get; set; }

        /// <summary>
        /// One category, pairing its Code with the display Name.
        /// </summary>
        public class Category
        {
            [JsonProperty("Code")]
            public String Code { get; set; }

            [JsonProperty("Name")]
            public String Name { get; set; }
        }
    }
}
