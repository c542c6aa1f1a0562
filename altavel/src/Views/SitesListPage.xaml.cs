/*
 * Code-behind for a XAML-compiled page derived from BasePage; its constructor only builds the
 * declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using altavel.Models;
using altavel.ViewModels;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesListPage : BasePage
    {
        #region ctor

        public SitesListPage()
        {
            // Named XAML elements stay null until this generated call has run.
            InitializeComponent();
        }
        #endregion
    }
}
