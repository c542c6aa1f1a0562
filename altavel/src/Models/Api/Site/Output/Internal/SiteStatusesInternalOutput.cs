using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// Statuses of several site registrations; Code "2" means success.
    /// </summary>
    public class SiteStatusesInternalOutput
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public List<SiteStatusInternal> Items { get; set; }

        public class SiteStatusInternal
        {
            /// <summary>
            /// The registration id.
            /// </summary>
            public int ID { get; set; }

            public string StatusDate { get; set; }

            public string SiteId { get; set; }

            public string Status { get; set; }
        }
    }
}
