/*
 * Receives one page of service events for a product. Total and Page are paging counters, and the
 * status is read into the nested Status enum through the TechnicalDetailsStatus property. Items
 * lists each event with its date, type, engineer, order, payment type, report and short
 * description. Each event also carries the product identifiers and attachment metadata. Attachment
 * Path is excluded from JSON, so code in this program sets it after reading.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    public class ServiceEventOutput
    {
        /// <summary>
        /// A reply without these keys leaves 0, while an explicit JSON null fails deserialization.
        /// </summary>
        [JsonProperty("Total")]
        public Int32 Total { get; set; }

        [JsonProperty("Page")]
        public Int32 Page { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        /// <summary>
        /// Bound to the Status key despite the property name; accepts the number or the member
        /// name.
        /// </summary>
        [JsonProperty("Status")]
        public Status TechnicalDetailsStatus { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Items")]
        public IList<ServiceEvent> Items { get; set; }

        /// <summary>
        /// One service event; dates and identifiers are all kept as strings, with no parsing here.
        /// </summary>
        public class ServiceEvent
        {
            [JsonProperty("ServiceDate")]
            public String ServiceDate { get; set; }

            [JsonProperty("ServiceType")]
            public String ServiceType { get; set; }

            [JsonProperty("ServiceCid")]
            public String ServiceCid { get; set; }

            [JsonProperty("ServiceEngineer")]
            public String ServiceEngineer { get; set; }

            [JsonProperty("ServiceOrder")]
            public String ServiceOrder { get; set; }

            [JsonProperty("PaymentType")]
            public String PaymentType { get; set; }

            [JsonProperty("ServiceReport")]
            public String ServiceReport { get; set; }

            [JsonProperty("ShortDescription")]
            public String ShortDescription { get; set; }

            /// <summary>
            /// The C# name CID is bound to the JSON key Cid; ServisID uses the key spelling
            /// ServisID exactly.
            /// </summary>
            [JsonProperty("Cid")]
            public String CID { get; set; }

            [JsonProperty("SerialNumber")]
            public String SerialNumber { get; set; }

            [JsonProperty("ServisID")]
            public String ServisID { get; set; }

            /// <summary>
            /// Stays null when the event has no Attachments key.
            /// </summary>
            [JsonProperty("Attachments")]
            public IList<Attachment> Attachments { get; set; }

            public class Attachment
            {
                [JsonProperty("CreationDate")]
                public String CreationDate { get; set; }

                [JsonProperty("FileCategory")]
                public String FileCategory { get; set; }

                [JsonProperty("Id")]
                public String Id { get; set; }

                [JsonProperty("LastModificationDate")]
                public String LastModificationDate { get; set; }

                [JsonProperty("Name")]
                public String Name { get; set; }

                [JsonProperty("Size")]
                public String Size { get; set; }

                /// <summary>
                /// JsonIgnore leaves Path null after deserialization and keeps it out of serialized
                /// output.
                /// </summary>
                [JsonIgnore]
                public String Path { get; set; }
            }
        }

        /// <summary>
        /// The values 0, 1 and 2 must keep matching the wire numbers, for example 1 means WARNING.
        /// </summary>
        public enum Status
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2
        }
    }
}
