/*
 * Models a paged list of service events: integer Total and Page values, status fields, and Items
 * of ServiceEventInternal. As in the details output, the "Status" key binds to ResponseStatus,
 * typed by the nested Status enum with explicit values 0 to 2.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class ServiceEventInternalOutput
    {
        [JsonProperty("Total")]
        public int Total { get; set; }

        [JsonProperty("Page")]
        public int Page { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// This is named ResponseStatus because a member named Status would clash with the nested
        /// enum; the JSON key remains "Status".
        /// </summary>
        [JsonProperty("Status")]
        public Status ResponseStatus { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("Items")]
        public List<ServiceEventInternal> Items { get; set; }

        public class ServiceEventInternal
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Date")]
            public string Date { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }

            [JsonProperty("TypeCode")]
            public string TypeCode { get; set; }

            [JsonProperty("OrderNumber")]
            public string OrderNumber { get; set; }

            /// <summary>
            /// Each item has its own Total and RowNumber as strings, separate from the outer
            /// integer Total; nothing here compares or converts them.
            /// </summary>
            [JsonProperty("Total")]
            public string Total { get; set; }

            [JsonProperty("RowNumber")]
            public string RowNumber { get; set; }
        }

        public enum Status
        {
            OK = 0,

            WARNING = 1,

            ERROR = 2
        }
    }
}
