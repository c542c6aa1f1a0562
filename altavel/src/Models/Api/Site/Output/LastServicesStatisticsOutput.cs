/*
 * Maps the past services statistics reply: the status block and a Services list whose entries pair
 * month and period labels with installation and service counts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class LastServicesStatisticsOutput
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

        [JsonProperty("Services")]
        public IList<Service> Services { get; set; }

        /// <summary>
        /// Every field is a string, counts and MonthsGap included. JSON numbers arrive as text and
        /// need parsing before arithmetic, and a missing key stays null rather than zero.
        /// </summary>
        public class Service
        {
            [JsonProperty("InstallationsNumber")]
            public string InstallationsNumber { get; set; }

            [JsonProperty("MonthName")]
            public string MonthName { get; set; }

            [JsonProperty("MonthsGap")]
            public string MonthsGap { get; set; }

            [JsonProperty("PeriodLabel")]
            public string PeriodLabel { get; set; }

            [JsonProperty("ServicesNumber")]
            public string ServicesNumber { get; set; }
        }
    }
}
