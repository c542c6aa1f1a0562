/*
 * Maps the reply for a single location: the common status block plus one LocationDetails record
 * under the JSON key Item. Item stays null when the JSON has no Item key, so code reading the
 * details has to check it first, notably when Status is not OK. The nested LocationDetails carries
 * identity, type, site-type, coordinate and child-count fields.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Locations.Output
{
    public class GetLocationDetailsOutput
    {
        /// <summary>
        /// Newtonsoft accepts either the name or the number, so reordering these members changes
        /// which number maps to OK (0), WARNING (1) and ERROR (2).
        /// </summary>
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

        [JsonProperty("Item")]
        public LocationDetails Item { get; set; }

        /// <summary>
        /// Coordinates, Revision, SiteTypeId and both counts are nullable, so a JSON null leaves
        /// them null instead of failing.
        /// </summary>
        public class LocationDetails
        {
            [JsonProperty("Id")]
            public int Id { get; set; }

            [JsonProperty("Node")]
            public string Node { get; set; }

            [JsonProperty("SiteServisId")]
            public string SiteServisId { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("LocalName")]
            public string LocalName { get; set; }

            [JsonProperty("CustomerName")]
            public string CustomerName { get; set; }

            [JsonProperty("TypeCode")]
            public string TypeCode { get; set; }

            [JsonProperty("TypeName")]
            public string TypeName { get; set; }

            /// <summary>
            /// Id and ParentLocationId are plain ints: a missing key reads as 0, and a JSON null
            /// makes Newtonsoft throw.
            /// </summary>
            [JsonProperty("ParentLocationId")]
            public int ParentLocationId { get; set; }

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
            /// These are counts, while the thumbnails in GetSublocationsOutput only carry true or
            /// false flags for the same facts.
            /// </summary>
            [JsonProperty("SubLocationsCount")]
            public int? SubLocationsCount { get; set; }

            [JsonProperty("SubInstallationsCount")]
            public int? SubInstallationsCount { get; set; }
        }
    }
}
