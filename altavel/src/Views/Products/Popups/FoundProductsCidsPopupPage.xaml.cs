/*
 * Code-behind whose constructor builds the page from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoundProductsCidsPopupPage
    {
        public FoundProductsCidsPopupPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
