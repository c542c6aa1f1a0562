/*
 * Maps the lifecycle statistics reply: the status block and a Lifecycles list giving two
 * installation counts for each lifecycle code and name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class LifecyclesStatisticsOutput
    {
        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        [JsonProperty("Lifecycles")]
        public IList<Lifecycle> Lifecycles { get; set; }

        /// <summary>
        /// The counts are strings, so JSON numbers are read as text and a missing key stays null
        /// rather than zero.
        /// </summary>
        public class Lifecycle
        {
            [JsonProperty("InstallationsChangingNumber")]
            public string InstallationsChangingNumber { get; set; }

            [JsonProperty("InstallationsNumber")]
            public string InstallationsNumber { get; set; }

            [JsonProperty("LifecycleCode")]
            public string LifecycleCode { get; set; }

            [JsonProperty("LifecycleName")]
            public string LifecycleName { get; set; }

        }
    }
}
