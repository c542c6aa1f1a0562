/*
 * Models a paged product-search response made up of integer Total and Page values, text status
 * fields, a Status enum and Items, a list of SearchProductInternal records. Status is read into
 * the nested ProductStatus enum, whose explicit values tie each number to a name. Inside each item
 * every field is a string, including the access flags and Quantity, except IsFactoryContainer,
 * which is a bool. A missing Items key leaves the list null rather than empty, and a missing Total
 * or Page stays 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class SearchProductInternalOutput
    {
        [JsonProperty("Total")]
        public int Total { get; set; }

        [JsonProperty("Page")]
        public int Page { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// This uses the nested enum, so a JSON Status of 1 reads as WARNING and 2 reads as ERROR.
        /// </summary>
        [JsonProperty("Status")]
        public ProductStatus Status { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        /// <summary>
        /// The list is null when the key is absent, and an empty JSON array gives an empty list, so
        /// code that reads it must handle both cases.
        /// </summary>
        [JsonProperty("Items")]
        public List<SearchProductInternal> Items { get; set; }

        public class SearchProductInternal
        {
            [JsonProperty("TypeCode")]
            public string TypeCode { get; set; }

            [JsonProperty("InstallationId")]
            public string InstallationId { get; set; }

            [JsonProperty("SiteId")]
            public string SiteId { get; set; }

            [JsonProperty("SiteName")]
            public string SiteName { get; set; }

            [JsonProperty("SiteAddress")]
            public string SiteAddress { get; set; }

            /// <summary>
            /// This is the only bool in the item, so a missing key reads as false. The access flags
            /// below are strings and stay null when missing.
            /// </summary>
            [JsonProperty("IsFactoryContainer")]
            public bool IsFactoryContainer { get; set; }

            [JsonProperty("SerialNumber")]
            public string SerialNumber { get; set; }

            [JsonProperty("Status")]
            public string Status { get; set; }

            /// <summary>
            /// The quantity is text, so it must be parsed before any arithmetic.
            /// </summary>
            [JsonProperty("Quantity")]
            public string Quantity { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("Key")]
            public string Key { get; set; }

            [JsonProperty("CountryCode")]
            public string CountryCode { get; set; }

            [JsonProperty("CategoryCode")]
            public string CategoryCode { get; set; }

            [JsonProperty("CategoryName")]
            public string CategoryName { get; set; }

            [JsonProperty("Cid")]
            public string Cid { get; set; }

            [JsonProperty("ProductName")]
            public string ProductName { get; set; }

            [JsonProperty("ProductGroup")]
            public string ProductGroup { get; set; }

            [JsonProperty("ProductGroupName")]
            public string ProductGroupName { get; set; }

            [JsonProperty("CustomerTag")]
            public string CustomerTag { get; set; }

            [JsonProperty("GlobalId")]
            public string GlobalId { get; set; }

            [JsonProperty("HasDetailsAccess")]
            public string HasDetailsAccess { get; set; }

            [JsonProperty("HasAttachmentsAccess")]
            public string HasAttachmentsAccess { get; set; }

            [JsonProperty("DeliveryDate")]
            public string DeliveryDate { get; set; }

            [JsonProperty("ManufacturingDate")]
            public string ManufacturingDate { get; set; }

            [JsonProperty("Manufacturer")]
            public string Manufacturer { get; set; }

            [JsonProperty("Attachment")]
            public string Attachment { get; set; }

            [JsonProperty("Lifecycle")]
            public string Lifecycle { get; set; }

            [JsonProperty("EmailToCaseFlag")]
            public string EmailToCaseFlag { get; set; }
        }

        public enum ProductStatus
        {
            /// <summary>
            /// The explicit values fix the number each name maps to, so reordering the members does
            /// not change how a numeric Status is read.
            /// </summary>
            OK = 0,

            WARNING = 1,

            ERROR = 2
        }
    }
}
