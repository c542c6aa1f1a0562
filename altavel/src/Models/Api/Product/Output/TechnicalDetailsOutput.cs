/*
 * Receives one page of technical details for a product. Total and Page are counters, the status is
 * read into the nested Status enum, and Items lists name and value pairs with their unit, code, id
 * and product group. Every property binds to the JSON key in its attribute.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    public class TechnicalDetailsOutput
    {
        [JsonProperty("Total")]
        public Int32 Total { get; set; }

        [JsonProperty("Page")]
        public Int32 Page { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        /// <summary>
        /// Bound to the Status key; the reply may send the number or the member name.
        /// </summary>
        [JsonProperty("Status")]
        public Status TechnicalDetailsStatus { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Items")]
        public IList<TechnicalDetails> Items { get; set; }

        /// <summary>
        /// One technical parameter; Value is text, so a number such as 230 together with Unit V
        /// arrives as the strings 230 and V.
        /// </summary>
        public class TechnicalDetails
        {
            [JsonProperty("Code")]
            public String Code { get; set; }

            [JsonProperty("Id")]
            public String Id { get; set; }

            [JsonProperty("Name")]
            public String Name { get; set; }

            [JsonProperty("ProductGroup")]
            public String ProductGroup { get; set; }

            [JsonProperty("Unit")]
            public String Unit { get; set; }

            [JsonProperty("Value")]
            public String Value { get; set; }
        }

        /// <summary>
        /// The numbers 0, 1 and 2 are the wire values and must stay as they are.
        /// </summary>
        public enum Status
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2
        }
    }
}
