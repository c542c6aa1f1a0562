/*
 * A popup page whose content is declared in its companion XAML file.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace altavel.Views.Popups
{
    public partial class DateInputPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DateInputPopupPage()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent ();
        }
    }
}
