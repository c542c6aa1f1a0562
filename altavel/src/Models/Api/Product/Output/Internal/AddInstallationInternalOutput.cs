/*
 * Carries the result of adding an installation: the new InstallationId and the same five status
 * strings the other replies use, each filled from the JSON key of the same name.
 */
using Newtonsoft.Json;
using System;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class AddInstallationInternalOutput
    {
        /// <summary>
        /// Declared as a string, so an identifier sent as a JSON number is taken in as its text
        /// form.
        /// </summary>
        [JsonProperty("InstallationId")]
        public String InstallationId { get; set; }

        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        [JsonProperty("Status")]
        public String Status { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("Code")]
        public String Code { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }
    }
}
