using Xamarin.Forms.Xaml;

namespace altavel.Views.ServiceEvents.Internal
{
    /// <summary>
    /// The page of NewServiceEventInternalViewModel (paired by NavigationService.Bind).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewServiceEventInternalPage : BasePage
    {
        public NewServiceEventInternalPage()
        {
            InitializeComponent();
        }
    }
}
