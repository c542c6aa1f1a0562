/*
 * Holds the reply to a feedback submission: the usual status and code fields, plus Total as a
 * string and Page as an int.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Feedback.Output
{
    public class SendFeedbackOutput
    {
        public enum ServisStatuses
        {
            OK,
            WARNING,
            ERROR
        };

        [JsonProperty("Total")]
        public string Total { get; set; }

        [JsonProperty("Page")]
        public int Page { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// Newtonsoft reads this from either the member name or its number, so OK, WARNING and
        /// ERROR must keep their order as 0, 1 and 2.
        /// </summary>
        [JsonProperty("Status")]
        public ServisStatuses Status { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }
    }
}
