using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    /// <summary>
    /// A page of installations (of a user or of a site), with the total count for paging.
    /// </summary>
    public class ProductOutput
    {
        public List<Product> Items { get; set; }

        public int Total { get; set; }

        public class Product
        {
            public string MatServisId { get; set; }

            public string MatSerialNumber { get; set; }

            public string MatStatusName { get; set; }

            public string CID { get; set; }

            public string ProductName { get; set; }

            public string DBUName { get; set; }

            public string DSYName { get; set; }

            public string SitServisId { get; set; }

            public string SitName { get; set; }

            public string SitFullAddress { get; set; }

            public double SitLatitude { get; set; }

            public double SitLongitude { get; set; }

            public bool IsFavorite { get; set; }

            /// <summary>
            /// Set by the app when the product is kept as a draft; not part of the response.
            /// </summary>
            public bool IsDownloaded { get; set; }
        }
    }
}
