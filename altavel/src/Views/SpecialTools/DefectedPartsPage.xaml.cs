/*
 * Xamarin.Forms page deriving from BasePage, with its XAML layout compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using altavel.Services;
using altavel.Models;
using altavel.Resources;

namespace altavel.Views.SpecialTools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefectedPartsPage : BasePage
    {
        public DefectedPartsPage()
        {
            // Builds the page from its XAML; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
