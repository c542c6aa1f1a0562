// Stand-in for ZXing.Net.Mobile.Forms (not served by any registry): the 2.4 API of the scanner view and overlay; the host (text screen) decodes an image and hands the result to RaiseScanResult.
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        // The camera is on while scanning; results are only taken while also analyzing. The host checks both.
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        // Called by the renderer (here the text screen) with a decoded barcode.
        public void RaiseScanResult(Result result)
        {
            Result = result;
            ScanResultCommand?.Execute(Result);
        }
    }

    // The default overlay: the hint text under the scanning area.
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public ZXingDefaultOverlay()
        {
            InputTransparent = true;
            var bottomLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End };
            bottomLabel.SetBinding(Label.TextProperty, new Binding(nameof(BottomText), source: this));
            Children.Add(bottomLabel);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }
    }
}
