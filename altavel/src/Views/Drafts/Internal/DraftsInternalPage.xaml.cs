/*
 * Code-behind for a compiled XAML page built on BasePage, adding nothing beyond loading its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Drafts.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DraftsInternalPage : BasePage
    {
        public DraftsInternalPage()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
