/*
 * Declares the QR scanner page as a XAML-compiled BasePage whose constructor only loads its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace altavel.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScannerPage : BasePage {
        public QRScannerPage() {
            // Creates the controls declared in XAML, so none of them exist before this call.
            InitializeComponent();
        }
    }
}
