/*
 * Receives one page of recommended services. Total and Page are paging counters, and the status is
 * read into the nested Status enum. Items lists the services. Each service may carry attachment
 * metadata, and attachments have a Path that is never read from or written to JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    public class RecommendedServiceOutput
    {
        /// <summary>
        /// Total and Page are Int32, so a reply without them leaves 0, which cannot be told apart
        /// from a real zero.
        /// </summary>
        [JsonProperty("Total")]
        public Int32 Total { get; set; }

        [JsonProperty("Page")]
        public Int32 Page { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        /// <summary>
        /// The property is named TechnicalDetailsStatus, but it is bound to the Status key, and its
        /// type is this class's own Status enum.
        /// </summary>
        [JsonProperty("Status")]
        public Status TechnicalDetailsStatus { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Items")]
        public IList<RecommendedService> Items { get; set; }

        public class RecommendedService
        {
            [JsonProperty("ServiceStatus")]
            public String ServiceStatus { get; set; }

            [JsonProperty("ServiceType")]
            public String ServiceType { get; set; }

            [JsonProperty("ServiceCid")]
            public String ServiceCid { get; set; }

            [JsonProperty("PlannedDate")]
            public String PlannedDate { get; set; }

            [JsonProperty("PlannedRecommended")]
            public String PlannedRecommended { get; set; }

            [JsonProperty("Comment")]
            public String Comment { get; set; }

            /// <summary>
            /// Holds metadata for each file linked to the service, such as name, size, category and
            /// dates, with all values as strings.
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

                /// <summary>
                /// The size is a string, so any arithmetic on it needs an explicit parse.
                /// </summary>
                [JsonProperty("Size")]
                public String Size { get; set; }

                /// <summary>
                /// JsonIgnore keeps Path out of both deserialization and serialization, so it stays
                /// null until code in this program sets it.
                /// </summary>
                [JsonIgnore]
                public String Path { get; set; }
            }
        }

        /// <summary>
        /// The values 0, 1 and 2 match the numbers sent on the wire, for example 2 means ERROR.
        /// </summary>
        public enum Status
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2
        }
    }
}
