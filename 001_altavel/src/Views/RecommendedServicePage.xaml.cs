using altavel.Clashes;
using altavel.Event;
using altavel.Logic.Schedule;
using altavel.Views.Dialog;
using altavel.Views.Help;
using altavel.Views.Notice;
using altavel.Views.Proc;
using altavel.Views.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecommendedServicePage : BasePage {
        public RecommendedServicePage() {
            // Builds the controls from the page's markup; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
