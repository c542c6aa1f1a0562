/*
 * Maps a page of documents from the internal listing: the status block, a Total and Items of
 * DocumentInternal. Several C# names differ from their JSON keys. The JsonProperty strings, not
 * the property names, decide which JSON values are read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class DocumentInternalOutput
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
        /// ServisStatus reads the JSON key Status; the enum named Status is only its type.
        /// </summary>
        [JsonProperty("Status")]
        public Status ServisStatus { get; set; }

        [JsonProperty("Items")]
        public IList<DocumentInternal> Items { get; set; }

        public class DocumentInternal
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            /// <summary>
            /// Name reads FileName and Size reads Length; renaming the C# property leaves the JSON
            /// key unchanged.
            /// </summary>
            [JsonProperty("FileName")]
            public string Name { get; set; }

            [JsonProperty("Length")]
            public string Size { get; set; }

            [JsonProperty("FileCategory")]
            public string FileCategory { get; set; }

            [JsonProperty("FileCategoryName")]
            public string FileCategoryName { get; set; }

            [JsonProperty("FileCreationDate")]
            public string FileCreationDate { get; set; }

            [JsonProperty("FileUpdateDate")]
            public string FileUpdateDate { get; set; }

            /// <summary>
            /// Kept as a string, so the value is not parsed into a bool here.
            /// </summary>
            [JsonProperty("IsExternallyVisible")]
            public string IsExternallyVisible { get; set; }

            [JsonProperty("Path")]
            public string Path { get; set; }
        }
    }
}
