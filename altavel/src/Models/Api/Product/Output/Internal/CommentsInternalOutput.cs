/*
 * Receives the comments attached to something, as the shared status strings plus an Items list of
 * Comment entries. Newtonsoft.Json fills both levels from the JSON keys named in the attributes.
 * Stays null rather than empty when the reply omits Items.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class CommentsInternalOutput
    {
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

        [JsonProperty("Items")]
        public List<Comment> Items { get; set; }

        /// <summary>
        /// One comment, giving its author's name and email, its text in Description, and its
        /// creation and update times.
        /// </summary>
        public class Comment
        {
            [JsonProperty("Creator")]
            public String Creator { get; set; }

            [JsonProperty("CreatorEmail")]
            public String CreatorEmail { get; set; }

            /// <summary>
            /// Both timestamps are kept as strings, so no date parsing or time zone handling
            /// happens in this class.
            /// </summary>
            [JsonProperty("CreateDate")]
            public String CreateDate { get; set; }

            [JsonProperty("UpdateDate")]
            public String UpdateDate { get; set; }

            [JsonProperty("Description")]
            public String Description { get; set; }
        }
    }
}
