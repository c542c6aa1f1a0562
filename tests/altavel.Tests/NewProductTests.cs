using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace altavel.Tests
{
    /// <summary>
    /// J12 register a new product (external and internal, add many), J22 drafts, J23 QR scan and nameplate reading.
    /// </summary>
    [Collection("phone")]
    public class NewProductTests
    {
        private readonly PhoneFixture _fixture;

        public NewProductTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void A_scanned_QR_code_fills_the_serial_and_year_from_the_server()
        {
            var phone = AddProduct(Phone.ExternalUser);
            phone.Tap("button: QR / barcode");
            Assert.Contains("> QRScannerPage", phone.Screen);

            phone.Do("scan " + QrImage("AV1;SN=AVD5-2023-05511;CID=AVD580-12A7-4;Y=2023;M=CCU-24"));
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Contains("label: QR found", phone.Screen);
            Assert.Equal("AVD5-2023-05511", EntryAfter(phone, "label: Serial number"));
            Assert.Equal("2023", EntryAfter(phone, "label: Production year"));
            Assert.Contains("[device] play ding.mp3", phone.Printed);
        }

        [Fact]
        public void A_nameplate_photo_fills_the_serial_and_a_photo_without_text_asks_to_try_again()
        {
            var phone = AddProduct(Phone.ExternalUser);
            phone.Tap("button: Scan using photo");
            phone.Do("photo " + NameplateImage("AVD8-2024-00871"));
            phone.Tap("button: Scan from photo");
            Assert.Contains("> CameraPage", phone.Screen);
            phone.Tap("button: Take photo");
            WaitFor(phone, "button: Looks good");
            phone.Tap("button: Looks good");
            Assert.Equal("AVD8-2024-00871", EntryAfter(phone, "label: Serial number"));

            phone.Tap("button: Scan serial number");
            phone.Tap("button: Take photo");
            phone.Do("photo " + NameplateImage(""));
            WaitFor(phone, "dialog: alert 'Recognition failed'");
            phone.Answer("Ok");
            Assert.Contains("> CameraPage", phone.Screen);
            Assert.Contains("button: Take photo", phone.Screen);
        }

        [Fact]
        public void Offline_the_product_is_saved_as_a_draft_that_Drafts_lists_opens_and_deletes_after_asking()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.ExternalUser);
            phone.Restart(offline: true);
            phone.Tap("Add product");
            Assert.Contains("label: You are offline: switched to draft mode", phone.Screen);
            Assert.DoesNotContain("button: Save product", phone.Screen);

            phone.Tap("button: Save draft");
            Assert.Contains("label: You have to fill all", phone.Screen);
            TypeAfter(phone, "label: Serial number", "AVX-2025-00042");
            phone.Tap("button: Save draft");
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);

            phone.Do("menu");
            phone.Tap("row: <home_myproducts.png> | Drafts");
            phone.Tap("SN: AVX-2025-00042");
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Equal("AVX-2025-00042", EntryAfter(phone, "label: Serial number"));

            phone.Do("back");
            phone.Tap("tap: <delete_icon_abb.svg>");
            Assert.Contains("dialog: confirm 'Confirm': Are you sure you want to delete the draft?", phone.Screen);
            phone.Answer("Cancel");
            Assert.Contains("SN: AVX-2025-00042", phone.Screen);
            phone.Tap("tap: <delete_icon_abb.svg>");
            phone.Answer("Yes");
            Assert.Contains("label: No drafts saved", phone.Screen);
            Assert.DoesNotContain("AVX-2025-00042", File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json")));
        }

        // ---- helpers ----

        private Phone AddProduct(string user)
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(user);
            phone.Tap("Add product");
            return phone;
        }

        /// <summary>The text of the first entry after the line with the label.</summary>
        private static string EntryAfter(Phone phone, string label)
        {
            var line = LinesAfter(phone, label).First(x => Regex.IsMatch(x, @"^\[\d+\] +entry"));
            return line.Substring(line.IndexOf(": ", StringComparison.Ordinal) + 2);
        }

        private static void TypeAfter(Phone phone, string label, string text)
        {
            var line = LinesAfter(phone, label).First(x => Regex.IsMatch(x, @"^\[\d+\] +entry"));
            phone.Do($"type {Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value} {text}");
        }

        private static System.Collections.Generic.IEnumerable<string> LinesAfter(Phone phone, string label)
        {
            phone.Find(label);
            return phone.Screen.Split('\n').SkipWhile(x => !(x.StartsWith("[") && x.Contains(label))).Skip(1);
        }

        /// <summary>OCR can take longer than one screen settle on a busy machine.</summary>
        private static void WaitFor(Phone phone, string text)
        {
            for (int i = 0; i < 6 && !phone.Screen.Contains(text); i++)
            {
                phone.Do("");
            }
            Assert.Contains(text, phone.Screen);
        }

        private static string QrImage(string text)
        {
            var pixels = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            return Save(bitmap);
        }

        /// <summary>A portrait photo of a plate with one line of text in its middle (none when empty).</summary>
        private static string NameplateImage(string text)
        {
            using var bitmap = new SKBitmap(600, 700);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 48, IsAntialias = true })
            {
                canvas.Clear(SKColors.White);
                canvas.DrawText(text, 90, 360, paint);
            }
            return Save(bitmap);
        }

        private static string Save(SKBitmap bitmap)
        {
            var path = Path.Combine(Path.GetTempPath(), "altavel-tests-" + Guid.NewGuid().ToString("N") + ".png");
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }
    }
}
