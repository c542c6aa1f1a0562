using altavel.Controls;
using altavel.Infrastructure.Rest;
using altavel.Resources;
using altavel.Infrastructure;
using altavel.Infrastructure.Device;
using altavel.Infrastructure.Logging;
using altavel.Infrastructure.Localization;
using altavel.Localization;
using altavel.GeneralManager;
using Autofac;
using altavel.ViewModels.TabbedProduct.Internal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using altavel.Infrastructure.Navigation;

namespace altavel.Views.TabbedProduct.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProductRecommendedServicesInternalView : ContentView
    {
        /// <summary>
        /// No BindingContext is set here, so the XAML bindings resolve against whatever the parent
        /// page supplies.
        /// </summary>
        public ProductRecommendedServicesInternalView()
        {
            // Builds the XAML tree; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
