/*
 * Code-behind for a BasePage-derived page whose markup is XAML-compiled and loaded on
 * construction.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
using altavel.Controls;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : BasePage
    {
        public MenuPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
