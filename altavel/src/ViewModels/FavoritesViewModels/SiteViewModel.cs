/*
 * Wraps a favorite site and its products as an expandable group for a list. The site view model is
 * itself the group's item collection. SiteProducts keeps every product of the site, and the
 * collection holds copies of them only while the group is expanded. Toggling Expanded moves the
 * products in or out and notifies the arrow rotation.
 */
using Xamarin.Forms;
using System.ComponentModel;
using altavel.Models.Api.Product.Output;
using altavel.Data;
using MvvmHelpers;
using Acr.UserDialogs;

namespace altavel.ViewModels.FavoritesViewModels
{
    /// <summary>
    /// Read-only wrapper that exposes one product's fields and the shared icons to a list row.
    /// </summary>
    public class ProductViewModel
    {
        private readonly ProductOutput.Product _product;

        public ProductViewModel(ProductOutput.Product product)
        {
            _product = product;
        }

        public string ProductName { get { return _product.DBUName; } }

        public string Description { get { return _product.DSYName; } }

        public string CID { get { return _product.CID; } }

        public ProductOutput.Product Product
        {
            get { return _product; }
        }

        public ImageSource ProductIcon
        {
            get { return StaticImageManager.SmallProductIcon; }
        }

        public ImageSource RemoveCrossIcon
        {
            get { return StaticImageManager.RemoveCross; }
        }
    }

    public delegate void RemoveProductTappedEventHandler(SiteFavorite site, ProductViewModel product);

    /// <summary>
    /// Serves as both a list group header and its own item list. Its base collection is emptied
    /// when collapsed and refilled from SiteProducts when expanded.
    /// </summary>
    public class SiteViewModel : ObservableRangeCollection<ProductViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Full product list for the site, built once in the constructor. The base collection only
        /// mirrors it while expanded.
        /// </summary>
        public ObservableRangeCollection<ProductViewModel> SiteProducts =
            new ObservableRangeCollection<ProductViewModel>();

        bool _expanded;
        int _productsCount;
        bool _productsCountVisiblity;

        public SiteViewModel(SiteFavorite site, bool expanded = false)
        {
            Site = site;
            _expanded = expanded;

            foreach (var product in site.Products)
            {
                SiteProducts.Add(new ProductViewModel(product));
            }
            // ProductsCount and ProductsCountVisibility are set only here, and their setters raise
            // no change notification.
            ProductsCount = SiteProducts.Count;
            ProductsCountVisibility = ProductsCount == 0 ? false : true ;

            // Starts with items showing only when created expanded. This matches what the Expanded
            // setter does later.
            if (expanded)
            {
                AddRange(SiteProducts);
            }
        }

        public string Name { get { return Site.Site.Name; } }

        public string Location
        {
            get { return Site.Site.CountryCode + " " + Site.Site.City + " " + Site.Site.SiteAddress; }
        }

        public int ProductsCount
        {
            get => _productsCount;
            set => _productsCount = value;
        }

        public bool ProductsCountVisibility
        {
            get => _productsCountVisiblity;
            set => _productsCountVisiblity = value;
        }

        public SiteFavorite Site { get; set; }

        /// <summary>
        /// The setter acts only on a real change, so setting the same value twice neither adds the
        /// products twice nor clears the list.
        /// </summary>
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    if (_expanded)
                    {
                        AddRange(SiteProducts);

                    }
                    else
                    {
                        Clear();
                    }
                    // ArrowRotation has no setter of its own, so it must be notified here for the
                    // arrow to follow the expanded state.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Expanded)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ArrowRotation)));
                }
            }
        }

        /// <summary>
        /// 180 degrees flips the expand arrow while the group is open. 0 leaves it in its resting
        /// direction.
        /// </summary>
        public double ArrowRotation
        {
            get
            {
                if (Expanded)
                {
                    return 180;
                }
                return 0;
            }
        }

        public ImageSource ArrowExpandIcon
        {
            get { return StaticImageManager.ArrowExpand; }
        }

        public ImageSource SitePointerIcon
        {
            get { return StaticImageManager.SitePointerGray; }
        }

        public ImageSource NewProductIcon
        {
            get { return StaticImageManager.NewProductIcon; }
        }

        public ImageSource RemoveCrossIcon
        {
            get { return StaticImageManager.RemoveCross; }
        }       
    }
}
