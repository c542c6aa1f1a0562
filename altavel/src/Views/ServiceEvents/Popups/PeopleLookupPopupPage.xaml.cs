/*
 * Popup page whose layout comes from its paired XAML markup.
 */
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.ServiceEvents.Popups
{
    public partial class PeopleLookupPopupPage : PopupPage
    {
        public PeopleLookupPopupPage()
        {
            // Builds the controls declared in that XAML.
            InitializeComponent();
        }
    }
}
