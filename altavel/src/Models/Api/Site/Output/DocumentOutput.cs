/*
 * Maps a page of site documents in the same shape as DocumentInternalOutput. Each Document here
 * also carries its SiteId and reads the JSON keys Name and Size directly. It has no category name
 * or visibility flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class DocumentOutput
    {
        public enum Status
        {
            OK,
            WARNING,
            ERROR
        };

        [JsonProperty("Total")]
        public int Total { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Reads the JSON key Status; the member order makes OK 0, WARNING 1 and ERROR 2 when the
        /// value arrives as a number.
        /// </summary>
        [JsonProperty("Status")]
        public Status ServisStatus { get; set; }

        [JsonProperty("Items")]
        public IList<Document> Items { get; set; }

        public class Document
        {
            [JsonProperty("SiteId")]
            public string SiteId { get; set; }

            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            /// <summary>
            /// Size and the dates are strings, so any numeric or date use needs parsing first.
            /// </summary>
            [JsonProperty("Size")]
            public string Size { get; set; }

            [JsonProperty("FileCategory")]
            public string FileCategory { get; set; }

            [JsonProperty("FileCreationDate")]
            public string FileCreationDate { get; set; }

            [JsonProperty("FileUpdateDate")]
            public string FileUpdateDate { get; set; }

            [JsonProperty("Path")]
            public string Path { get; set; }
        }
    }
}
