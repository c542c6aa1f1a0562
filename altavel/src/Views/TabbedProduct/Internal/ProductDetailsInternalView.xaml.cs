/*
 * Builds a Xamarin.Forms view from its compiled XAML layout, then passes the given product details
 * to Init.
 */
using altavel.Models.Api.Product.Output.Internal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedProduct.Internal {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductDetailsInternalView : ContentView {
		public ProductDetailsInternalView(ProductDetailsInternalOutput.ProductDetailsInternal productDetailsInternal) {
			InitializeComponent();
			// Called after InitializeComponent, so the elements declared in the XAML already exist
			// when Init runs.
			Init(productDetailsInternal);
		}

		private void Init(ProductDetailsInternalOutput.ProductDetailsInternal productDetailsInternal) {

		}
	}
}
