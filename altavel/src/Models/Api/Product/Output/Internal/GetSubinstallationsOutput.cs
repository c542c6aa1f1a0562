using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// The installations directly below one installation or site, with the total count.
    /// </summary>
    public class GetSubinstallationsOutput
    {
        public List<SubInstallation> Items { get; set; }

        public int Total { get; set; }

        public class SubInstallation
        {
            public string Id { get; set; }

            public string Cid { get; set; }

            public string SerialNumber { get; set; }

            public string ProductName { get; set; }

            public string CategoryName { get; set; }

            public bool HasSubInstallations { get; set; }
        }
    }
}
