// Part of the Android platform stand-in (not served by any registry): the text screen's handling of the views whose
// real renderers talk to device hardware: maps (circle, pins, moving the region) and the QR scanner (`scan <image file>`,
// decoded with ZXing.Net from pixels read by SkiaSharp).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Headless
{
    public partial class TextScreen
    {
        bool WalkDevice(View view, int indent, System.Collections.Generic.List<string> summary)
        {
            switch (view)
            {
                case Map map:
                    var center = map.VisibleRegion?.Center;
                    var at = center == null ? "no region" : $"centre {Coordinates(center.Value.Latitude, center.Value.Longitude)}";
                    Line(indent, $"map: {at}, {map.Pins.Count} pins", new Item { Kind = "map", Target = map });
                    if (map is altavel.Controls.CustomMap custom && custom.Circle != null)
                        Line(indent + 1, $"circle: centre {Coordinates(custom.Circle.Position.Latitude, custom.Circle.Position.Longitude)}, radius {(custom.Circle.Radius / 1000).ToString(CultureInfo.InvariantCulture)} km",
                            new Item { Kind = "circle", Target = custom.Circle, Owner = map });
                    foreach (var pin in map.Pins.ToList())
                    {
                        var address = string.IsNullOrEmpty(pin.Address) ? "" : $" ({OneLine(pin.Address)})";
                        Line(indent + 1, $"pin: {OneLine(pin.Label)}{address} at {Coordinates(pin.Position.Latitude, pin.Position.Longitude)}",
                            new Item { Kind = "pin", Target = pin, Owner = map });
                    }
                    return true;
                case ZXingScannerView scanner:
                    var state = scanner.IsScanning && scanner.IsAnalyzing ? "scanning (scan FILE)" : "stopped";
                    Line(indent, "scanner: " + state, new Item { Kind = "scanner", Target = scanner });
                    return true;
            }
            return false;
        }

        static string Coordinates(double latitude, double longitude) =>
            string.Format(CultureInfo.InvariantCulture, "{0:0.0000},{1:0.0000}", latitude, longitude);

        bool TapDevice(Item item)
        {
            // Only a pin answers a tap. A tap on the map itself raises no MapClicked here, unlike
            // the Android map renderer, which raises it.
            if (item.Target is Pin pin)
            {
                pin.SendMarkerClick();
                return true;
            }
            return false;
        }

        // `type N lat,lon` on a map moves it there, keeping the radius it shows.
        bool TypeDevice(Item item, string text)
        {
            if (!(item.Target is Map map))
                return false;
            var parts = text.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                throw new ScreenException("write the position as lat,lon");
            var radius = map.VisibleRegion?.Radius ?? Distance.FromKilometers(1);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), radius));
            return true;
        }

        // Decodes the image and hands the result to the visible scanner view, from another thread as the camera does.
        string Scan(string path)
        {
            var top = TopPage();
            var scanner = top == null ? null : Descendants(top).OfType<ZXingScannerView>().FirstOrDefault();
            if (scanner == null)
                return "? no scanner on the screen";
            if (!scanner.IsScanning || !scanner.IsAnalyzing)
                return "? the scanner is not scanning";
            if (!File.Exists(path))
                return $"? no file '{path}'";
            var result = Decode(path);
            if (result == null)
                return $"? no barcode found in '{path}'";
            Task.Run(() => scanner.RaiseScanResult(result));
            return null;
        }

        public static Result Decode(string path)
        {
            using (var decoded = SKBitmap.Decode(path))
            {
                if (decoded == null)
                    return null;
                using (var bitmap = decoded.Copy(SKColorType.Bgra8888))
                {
                    var pixels = bitmap.Bytes;
                    var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    var reader = new BarcodeReaderGeneric { AutoRotate = true, Options = new DecodingOptions { TryHarder = true } };
                    return reader.Decode(source);
                }
            }
        }
    }
}
