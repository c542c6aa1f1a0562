/*
 * Code-behind for a XAML-compiled page derived from BasePage; its constructor only loads the
 * markup.
 */
using altavel.Models;
using altavel.Services;
using altavel.ViewModels.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductPage : BasePage
    {
        public NewProductPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page stays
            // empty.
            InitializeComponent();
        }
    }
}
