/*
 * Maps the JSON result of a file upload: metadata for the stored file and its AttachmentId, next
 * to numeric Code and Status results.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.File.Output
{
    public class UploadAttachmentFileOutput
    {
        [JsonProperty("ContentType")]
        public string ContentType { get; set; }

        [JsonProperty("FileSize")]
        public int FileSize { get; set; }

        [JsonProperty("FileName")]
        public string FileName { get; set; }

        [JsonProperty("AttachmentId")]
        public string AttachmentId { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Code and Status are ints here, unlike the string Code in other replies, so a non-numeric
        /// value in the JSON makes deserialization fail.
        /// </summary>
        [JsonProperty("Code")]
        public int Code { get; set; }

        [JsonProperty("CodeText")]
        public string CodeText { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }

        [JsonProperty("StatusText")]
        public string StatusText { get; set; }
    }
}
