/*
 * Loads the page's XAML at runtime, then binds the element named currentPage to a field for code
 * use.
 */
namespace altavel.Views
{
    using ViewModels.Sites;
    using ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Extended;

    [XamlCompilation(XamlCompilationOptions.Compile)]   
    public partial class SitesListPage : BasePage
    {
        private BasePage currentPage;
        
        private void __InitComponentRuntime(){
        this.LoadFromXaml(typeof(global::altavel.Views.SitesListPage));
        // Must run after LoadFromXaml builds the tree; a missing name leaves the field null, and a
        // non-BasePage element throws on the cast.
        this.currentPage = ((global::altavel.Views.BasePage)(this.FindByName(@"currentPage")));
        }
    }
}
