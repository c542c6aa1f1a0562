/*
 * Receives one page of the user's registered products. Total and Page are integer counters, while
 * Status stays a plain string here rather than an enum. Each item lists a product's category,
 * identifiers, site and installation links, dates and status. Several C# names use a capitalised
 * ID suffix, while the JSON keys in the attributes keep their own casing, and only the keys decide
 * what is read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    public class RegisteredProductsOutput
    {
        [JsonProperty("Total")]
        public Int32 Total { get; set; }

        [JsonProperty("Page")]
        public Int32 Page { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        [JsonProperty("Status")]
        public String Status { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        /// <summary>
        /// Stays null when the reply has no Items key.
        /// </summary>
        [JsonProperty("Items")]
        public IList<RegisteredProduct> Items { get; set; }

        /// <summary>
        /// One registered product; every field, including the identifiers, is a string.
        /// </summary>
        public class RegisteredProduct
        {
            [JsonProperty("Category")]
            public String Category { get; set; }

            /// <summary>
            /// The C# name CID is bound to the JSON key Cid, as are InstallationID, MreID, SiteID
            /// and SreID to their keys.
            /// </summary>
            [JsonProperty("Cid")]
            public String CID { get; set; }

            [JsonProperty("CustomerTag")]
            public String CustomerTag { get; set; }

            /// <summary>
            /// Kept as text, not Boolean, so callers compare the string value themselves.
            /// </summary>
            [JsonProperty("HasAccessToInstallation")]
            public String HasAccessToInstallation { get; set; }

            [JsonProperty("InstallationId")]
            public String InstallationID { get; set; }

            [JsonProperty("LastUpdate")]
            public String LastUpdate { get; set; }

            [JsonProperty("MreId")]
            public String MreID { get; set; }
            
            [JsonProperty("RegistrationDate")]
            public String RegistrationDate { get; set; }

            [JsonProperty("SerialNumber")]
            public String SerialNumber { get; set; }

            [JsonProperty("SiteId")]
            public String SiteID { get; set; }

            [JsonProperty("SreId")]
            public String SreID { get; set; }

            /// <summary>
            /// Status carries the raw value, and StatusName carries its display text.
            /// </summary>
            [JsonProperty("Status")]
            public String Status { get; set; }

            [JsonProperty("StatusName")]
            public String StatusName { get; set; }
        }
    }
}
