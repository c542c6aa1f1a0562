/*
 * Models the response for a single service event, made up of status fields and one Item rather
 * than a list. The JSON "Status" key binds to ResponseStatus, which is typed by the nested Status
 * enum; its explicit values 0, 1 and 2 fix the name read for each number. All Item fields are
 * strings, so dates, hours and counts reach the code unparsed, and a missing key leaves its field
 * null.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class ServiceEventDetailsInternalOutput
    {
        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// A property named Status would clash with the nested enum of that name, so the C# name
        /// differs while the JSON key stays "Status".
        /// </summary>
        [JsonProperty("Status")]
        public Status ResponseStatus { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        /// <summary>
        /// A single object, not a list; it is null when the response carries no "Item" key.
        /// </summary>
        [JsonProperty("Item")]
        public ServiceEventDetailsInternal Item { get; set; }

        public class ServiceEventDetailsInternal
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Date")]
            public string Date { get; set; }

            [JsonProperty("Order")]
            public string Order { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }

            [JsonProperty("TypeCode")]
            public string TypeCode { get; set; }

            [JsonProperty("Payment")]
            public string Payment { get; set; }

            /// <summary>
            /// The JSON key "PaymentCode" binds to the property StatusCode, so code that reads
            /// StatusCode gets the value sent as PaymentCode.
            /// </summary>
            [JsonProperty("PaymentCode")]
            public string StatusCode { get; set; }

            [JsonProperty("ServiceEngineer")]
            public string ServiceEngineer { get; set; }

            [JsonProperty("Cid")]
            public string Cid { get; set; }

            [JsonProperty("ServiceName")]
            public string ServiceName { get; set; }

            [JsonProperty("ServiceHours")]
            public string ServiceHours { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("Report")]
            public string Report { get; set; }

            [JsonProperty("ProblemType")]
            public string ProblemType { get; set; }

            [JsonProperty("ProblemTypeCode")]
            public string ProblemTypeCode { get; set; }

            /// <summary>
            /// The count arrives as text, so it must be parsed before it can be compared or added.
            /// </summary>
            [JsonProperty("DocumentCount")]
            public string DocumentCount { get; set; }

            [JsonProperty("ContractId")]
            public string ContractId { get; set; }

            [JsonProperty("ContractName")]
            public string ContractName { get; set; }

            /// <summary>
            /// This visibility flag is a string, not a bool, so it keeps whatever text the payload
            /// sends.
            /// </summary>
            [JsonProperty("IsExternallyVisible")]
            public string IsExternallyVisible { get; set; }
        }

        public enum Status
        {
            OK = 0,

            WARNING = 1,

            ERROR = 2
        }
    }
}
