/*
 * Maps a location tree: the status block with Total and a single root Location under the JSON key
 * Location. Each Location holds its children in Locations, so the type allows the hierarchy to
 * nest to any depth. Reading all of it means recursing through each level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class LocationsOutput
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
        /// LocationsStatus reads the JSON key Status, and LocationInfo below reads the key
        /// Location.
        /// </summary>
        [JsonProperty("Status")]
        public Status LocationsStatus { get; set; }

        [JsonProperty("Location")]
        public Location LocationInfo { get; set; }

        public class Location
        {
            [JsonProperty("NodeId")]
            public string NodeId { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("CustomerName")]
            public string CustomerName { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }

            [JsonProperty("TypeName")]
            public string TypeName { get; set; }

            /// <summary>
            /// Null when the key is absent and empty for an empty array, so both cases mean a node
            /// with no children.
            /// </summary>
            [JsonProperty("Locations")]
            public IList<Location> Locations { get; set; }

            [JsonProperty("Level")]
            public string Level { get; set; }

            /// <summary>
            /// Level and HasInstalls are strings, not an int and a bool.
            /// </summary>
            [JsonProperty("HasInstalls")]
            public string HasInstalls { get; set; }
        }
    }
}
