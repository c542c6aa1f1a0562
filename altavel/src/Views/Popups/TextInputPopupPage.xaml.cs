using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInputPopupPage : PopupPage
    {
        public TextInputPopupPage()
        {
            // Bindings stay empty until a BindingContext is assigned; none is set here.
            InitializeComponent();
        }
    }
}
