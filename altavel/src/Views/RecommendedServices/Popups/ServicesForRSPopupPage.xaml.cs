/*
 * Popup page whose layout is defined in its paired XAML markup.
 */
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.RecommendedServices.Popups
{
    public partial class ServicesForRSPopupPage : PopupPage
    {
        public ServicesForRSPopupPage()
        {
            // Builds the XAML-declared controls for this page.
            InitializeComponent();
        }
    }
}
