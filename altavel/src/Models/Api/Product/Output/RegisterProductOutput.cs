/*
 * Holds the reply to a product registration. The top-level status is read into the nested
 * ServisStatuses enum and the RegistrationID as an integer, while the other fields stay strings.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output
{
    public class RegisterProductOutput
    {
        [JsonProperty("RegistrationStatus")]
        public String RegistrationStatus { get; set; }

        [JsonProperty("RegistrationID")]
        public Int32 RegistrationID { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        /// <summary>
        /// Accepts either the number or the member name in JSON; without a string enum converter it
        /// serializes back as the number.
        /// </summary>
        [JsonProperty("Status")]
        public ServisStatuses Status { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("Code")]
        public String Code { get; set; }

        /// <summary>
        /// The values 0, 1 and 2 are the wire values, so they must not be reordered or renumbered.
        /// </summary>
        public enum ServisStatuses
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2,
        }
    }
}
