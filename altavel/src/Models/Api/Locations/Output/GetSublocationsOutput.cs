/*
 * Maps one page of child locations: the common status block, Total and Page for paging, and Items
 * as a list of LocationThumbnail entries. Each thumbnail is a lighter form of the location record.
 * It reports only whether children exist, not how many.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Locations.Output
{
    public class GetSublocationsOutput
    {
        public enum ServisStatuses
        {
            OK,
            WARNING,
            ERROR
        };

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        [JsonProperty("Status")]
        public ServisStatuses Status { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        /// <summary>
        /// Total and Page are ints, so a JSON null for either makes Newtonsoft throw, while a
        /// missing key leaves 0.
        /// </summary>
        [JsonProperty("Total")]
        public int Total { get; set; }

        [JsonProperty("Page")]
        public int Page { get; set; }

        /// <summary>
        /// Null when the JSON has no Items key; an empty array gives an empty list instead.
        /// </summary>
        [JsonProperty("Items")]
        public List<LocationThumbnail> Items { get; set; }

        public class LocationThumbnail
        {
            [JsonProperty("Id")]
            public int Id { get; set; }

            [JsonProperty("Node")]
            public string Node { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("TypeCode")]
            public string TypeCode { get; set; }

            [JsonProperty("TypeName")]
            public string TypeName { get; set; }

            [JsonProperty("ParentLocationId")]
            public int ParentLocationId { get; set; }

            /// <summary>
            /// Nullable like the coordinate and Revision fields below, so a JSON null is kept as
            /// null.
            /// </summary>
            [JsonProperty("SiteTypeId")]
            public int? SiteTypeId { get; set; }

            [JsonProperty("SiteTypeName")]
            public string SiteTypeName { get; set; }

            [JsonProperty("SiteTypeIndustryCode")]
            public string SiteTypeIndustryCode { get; set; }

            [JsonProperty("Latitude")]
            public double? Latitude { get; set; }

            [JsonProperty("Longitude")]
            public double? Longitude { get; set; }

            [JsonProperty("Altitude")]
            public double? Altitude { get; set; }

            [JsonProperty("Revision")]
            public double? Revision { get; set; }

            /// <summary>
            /// Plain bools, so a missing key reads as false and cannot be told apart from a real
            /// false.
            /// </summary>
            [JsonProperty("HasSubLocations")]
            public bool HasSubLocations { get; set; }

            [JsonProperty("HasSubInstallations")]
            public bool HasSubInstallations { get; set; }
        }
    }
}
