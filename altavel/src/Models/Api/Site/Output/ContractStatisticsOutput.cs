/*
 * Maps a contract statistics reply: the status block with a numeric Status, plus two counts,
 * InstallationsNumber and OnContractNumber.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Site.Output
{
    public class ContractStatisticsOutput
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

        /// <summary>
        /// Both counts are ints, so a missing key reads as 0, the same as a real zero.
        /// </summary>
        [JsonProperty("InstallationsNumber")]
        public int InstallationsNumber { get; set; }

        [JsonProperty("OnContractNumber")]
        public int OnContractNumber { get; set; }
    }
}
