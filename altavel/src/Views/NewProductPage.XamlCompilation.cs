using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductPage : BasePage { }
}
