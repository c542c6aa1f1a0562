/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.SpecialTools
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ReportSummaryPage : BasePage
  {
    public ReportSummaryPage()
    {
      // Builds the controls declared in this page's XAML.
      InitializeComponent();
    }
  }
}
