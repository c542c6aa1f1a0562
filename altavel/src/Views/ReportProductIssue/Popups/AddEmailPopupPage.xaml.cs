/*
 * Popup page whose layout is built from its paired XAML markup when constructed.
 */
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.ReportProductIssue.Popups
{
    public partial class AddEmailPopupPage : PopupPage
    {
        public AddEmailPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tapping outside the popup is left to the base popup page's default handling.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
