using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    /// <summary>
    /// The product categories a product can be registered with.
    /// </summary>
    public class ProductCategoriesOutput
    {
        public IList<ProductCategory> Items { get; set; }

        public class ProductCategory
        {
            public string ProductType { get; set; }
        }
    }
}
