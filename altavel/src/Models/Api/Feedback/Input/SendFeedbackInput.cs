/*
 * Describes the JSON body for sending feedback. A FeedbackData object nests a User block with
 * contact details and a UserDeviceInfo block about the device and app, alongside the free-text
 * Content. The outer SendFeedbackInput class only groups the three nested types and carries no
 * fields of its own.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Feedback.Input
{
    public class SendFeedbackInput
    {
        public class User
        {
            [JsonProperty("Email")]
            public string Email { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("Surname")]
            public string Surname { get; set; }

            [JsonProperty("ContactNumber")]
            public string ContactNumber { get; set; }

            [JsonProperty("CountryCode")]
            public string CountryCode { get; set; }
        }
        public class UserDeviceInfo
        {
            [JsonProperty("Model")]
            public string Model { get; set; }

            [JsonProperty("SystemVersion")]
            public string SystemVersion { get; set; }

            [JsonProperty("Platform")]
            public string Platform { get; set; }

            [JsonProperty("DeviceType")]
            public string DeviceType { get; set; }

            [JsonProperty("AppVersion")]
            public string AppVersion { get; set; }
        }

        /// <summary>
        /// Root object to serialize; with Newtonsoft's default settings, a User or UserDeviceInfo
        /// left null is written as a JSON null rather than omitted.
        /// </summary>
        public class FeedbackData
        {
            [JsonProperty("User")]
            public User User { get; set; }

            [JsonProperty("UserDeviceInfo")]
            public UserDeviceInfo UserDeviceInfo { get; set; }

            [JsonProperty("Content")]
            public string Content { get; set; }
        }
    }
}
