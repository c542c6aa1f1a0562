/*
 * Defines a popup page whose constructor only builds its layout from the paired XAML markup.
 */
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.Popups
{
    public partial class AddCommentInternalPopupPage : PopupPage
    {
        public AddCommentInternalPopupPage()
        {
            InitializeComponent();
        }
    }
}
