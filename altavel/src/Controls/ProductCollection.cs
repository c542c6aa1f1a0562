/*
 * An observable list of ProductDB items that also carries a parent name and one ProductDB; the
 * constructor stores both but adds no items to the list.
 */
using System.Collections.ObjectModel;
using altavel.Models;

namespace altavel.Controls
{
    public class ProductCollection : ObservableCollection<ProductDB>
    {
        public ProductCollection(string parentName, ProductDB products)
        {
            Parent = parentName;
            Products = products;
        }

        public string Parent { get; set; }

        public ProductDB Products { get; set; }
    }
}
