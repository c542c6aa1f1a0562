/*
 * Plain data holder for the matches of a keyword product search; each match carries a CID, names
 * and a Path, all as text.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// Products whose CID or name matches a keyword.
    /// </summary>
    public class ProductLookupInternalOutput
    {
        public List<ProductLookup> Items { get; set; }

        public class ProductLookup
        {
            public string Cid { get; set; }

            public string ProductName { get; set; }

            public string CategoryName { get; set; }

            public string ProductGroupName { get; set; }

            /// <summary>
            /// Path is text only; its separator and form are not fixed here.
            /// </summary>
            public string Path { get; set; }
        }
    }
}
