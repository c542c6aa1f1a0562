/*
 * Receives the products found for a serial number. Unlike the other replies, Code is an integer
 * here, and the status uses the nested Status enum through a property named
 * TechnicalDetailsStatus. Items lists each match with its identifiers, installation, name, type
 * and manufacturing date.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    public class SearchProductInFCBySerialNumberOutput
    {
        /// <summary>
        /// Int32 rather than string, so a JSON string that is not numeric fails deserialization.
        /// </summary>
        [JsonProperty("Code")]
        public Int32 Code { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        [JsonProperty("Status")]
        public Status TechnicalDetailsStatus { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Items")]
        public IList<Product> Items { get; set; }

        /// <summary>
        /// One product matching the serial number; HasAccess is text, not Boolean.
        /// </summary>
        public class Product
        {
            [JsonProperty("Cid")]
            public String Cid { get; set; }

            [JsonProperty("HasAccess")]
            public String HasAccess { get; set; }

            [JsonProperty("InstallationId")]
            public String InstallationId { get; set; }

            [JsonProperty("ManufacturingDate")]
            public String ManufacturingDate { get; set; }

            [JsonProperty("ProductName")]
            public String ProductName { get; set; }

            [JsonProperty("ProductType")]
            public String ProductType { get; set; }

            [JsonProperty("SerialNumber")]
            public String SerialNumber { get; set; }
        }

        /// <summary>
        /// The values 0, 1 and 2 are the numbers exchanged on the wire.
        /// </summary>
        public enum Status
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2
        }
    }
}
