/*
 * Code-behind for a XAML page derived from BasePage, whose markup is compiled at build time.
 */
using Autofac;
using altavel.Controls.CustomTabbedView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsPage : BasePage
    {
        public ProductDetailsPage() : base()
        {
			// Builds the controls declared in the markup; named elements stay null until this call
			// runs.
			InitializeComponent();
		}
    }
}
