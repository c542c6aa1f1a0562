using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using altavel.Extensions;
using altavel.Services.ApiService;
using altavel.Services.ApiService.Models;

namespace altavel.Views.ReportProductIssue
{
    public partial class ReportProductIssuePage : BasePage
    {
        
        public ReportProductIssuePage()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
        
    }
}
