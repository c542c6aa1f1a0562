/*
 * Loads the page's XAML, then gives the ErrorsLayout and WarningsLayout bindable layouts their
 * item templates.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.ReportProductIssue.Internal
{
    public partial class ReportProductIssueInternalPage : BasePage
    {
        public ReportProductIssueInternalPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates both layouts from the XAML.
            BindableLayout.SetItemTemplate(ErrorsLayout, CreateRedTextTemplate());
            BindableLayout.SetItemTemplate(WarningsLayout, CreateOrangeTextTemplate());
        }
    }
}
