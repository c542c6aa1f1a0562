using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// The industry usages a site can be registered with.
    /// </summary>
    public class SitesTypesOutput
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public List<SiteType> Items { get; set; }

        public class SiteType
        {
            public string Value { get; set; }
        }
    }
}
