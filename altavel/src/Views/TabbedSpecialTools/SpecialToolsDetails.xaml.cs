/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSpecialTools
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SpecialToolsDetails : ContentView
  {
    public SpecialToolsDetails()
    {
      // Builds the XAML-declared controls; named elements are null until this runs.
      InitializeComponent();
    }
  }

}
