// Stand-in for ZXing.Net.Mobile.Forms (not served by any registry): the 2.4 API of the scanner view, page and overlay; the host (text screen) decodes an image and hands the result to RaiseScanResult.
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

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

        public event ScanResultDelegate OnScanResult;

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
            OnScanResult?.Invoke(Result);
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

    // A page holding a scanner view and the default overlay; scanning runs while the page is shown.
    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView _scanner;

        public ZXingScannerPage()
        {
            _scanner = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _scanner.OnScanResult += result => OnScanResult?.Invoke(result);

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            grid.Children.Add(_scanner);
            grid.Children.Add(new ZXingDefaultOverlay());
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => _scanner.IsScanning;
            set => _scanner.IsScanning = value;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _scanner.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            _scanner.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
