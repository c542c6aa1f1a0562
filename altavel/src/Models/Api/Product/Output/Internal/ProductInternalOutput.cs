using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// A page of installations found on a site, with the total count for paging.
    /// </summary>
    public class ProductInternalOutput
    {
        public List<ProductInternal> Items { get; set; }

        public int Total { get; set; }

        public class ProductInternal
        {
            public string ServisId { get; set; }

            public string Cid { get; set; }

            public string ProductName { get; set; }

            public string CategoryName { get; set; }

            public string SerialNumber { get; set; }

            public bool IsFavorite { get; set; }

            /// <summary>
            /// Set by the app when the product is kept as a draft; not part of the response.
            /// </summary>
            public bool IsDownloaded { get; set; }
        }
    }
}
