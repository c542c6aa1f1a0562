using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// The product groups a product can be chosen from.
    /// </summary>
    public class ProductGroupsInternalOutput
    {
        public List<ProductGroup> Items { get; set; }

        public class ProductGroup
        {
            public string Code { get; set; }

            public string Name { get; set; }
        }
    }
}
