/*
 * Maps the upcoming services statistics reply: the status block, a Months count, and a Services
 * list with the same entry shape as LastServicesStatisticsOutput.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class NextServicesStatisticsOutput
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

        [JsonProperty("Months")]
        public int Months { get; set; }

        [JsonProperty("Services")]
        public IList<Service> Services { get; set; }

        /// <summary>
        /// A separate nested type from LastServicesStatisticsOutput.Service, so the two are not
        /// interchangeable despite identical fields. Counts arrive as strings.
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
