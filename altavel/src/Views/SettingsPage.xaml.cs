using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    /// <summary>
    /// App info: the user's profile, language, environment, manuals and licences.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
