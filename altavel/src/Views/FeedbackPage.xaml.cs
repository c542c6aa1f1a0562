/*
 * Code-behind for a XAML page that is compiled at build time, derives from BasePage and adds no
 * logic of its own.
 */
namespace altavel.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : altavel.Views.BasePage {
        
        public FeedbackPage() {
            // Builds the page's controls from its XAML, so it must run before any element defined
            // there is used.
            this.InitializeComponent();
        }
    }
}
