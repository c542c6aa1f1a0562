/*
 * Code-behind for a BasePage whose build-time-compiled XAML is loaded in the constructor.
 */
using altavel.Models;
using altavel.ViewModels.SpecialTools;
using altavel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.ViewModels.SpecialTools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDefectedPartPage : BasePage
    {
        public NewDefectedPartPage()
        {
            // Creates the XAML-declared controls; code using them must follow this call.
            InitializeComponent();
        }
    }
}
