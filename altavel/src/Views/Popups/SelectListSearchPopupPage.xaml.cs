/*
 * Popup page with no logic of its own; its layout comes from XAML.
 */
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.Popups
{
    public partial class SelectListSearchPopupPage : PopupPage
    {
        public SelectListSearchPopupPage()
        {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
