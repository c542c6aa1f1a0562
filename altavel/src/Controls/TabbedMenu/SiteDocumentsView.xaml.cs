/*
 * A XAML-compiled content view with no logic of its own; its layout comes from the paired XAML
 * markup.
 */
using System.Threading.Tasks.Sources;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDocumentsView : ContentView
    {
        public SiteDocumentsView()
        {
            // Builds the elements declared in the XAML, so they exist before the view is shown.
            InitializeComponent();
        }
    }
}
