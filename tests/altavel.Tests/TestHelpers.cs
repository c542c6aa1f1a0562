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
    /// Steps and files more than one area's tests need: barcode and picture files to show the phone,
    /// opening a product as a user reaches it, and filling the new-site forms.
    /// </summary>
    internal static class TestHelpers
    {
        /// <summary>
        /// A PNG of the text as a barcode (ZXing.Net writes the pixels, SkiaSharp the PNG).
        /// </summary>
        public static string Barcode(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            var pixels = new BarcodeWriterPixelData
            {
                Format = format,
                Options = new EncodingOptions { Width = 300, Height = format == BarcodeFormat.QR_CODE ? 300 : 120, Margin = 10 },
            }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            return SavePng(bitmap);
        }

        /// <summary>
        /// Writes the bitmap as a PNG of that name into a folder of its own.
        /// </summary>
        public static string SavePng(SKBitmap bitmap, string name = "image.png")
        {
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return WriteFile(name, data.ToArray());
        }

        /// <summary>
        /// Writes a file of that name into a folder of its own; returns its path.
        /// </summary>
        public static string WriteFile(string name, byte[] content)
        {
            var path = Path.Combine(Path.GetTempPath(), "altavel-tests", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// The element number of a printed line ("[12] entry: ..." -> "12").
        /// </summary>
        public static string NumberOf(string line) => Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value;

        /// <summary>
        /// Types into the first entry printed after the line with the label.
        /// </summary>
        public static void TypeAfter(this Phone phone, string label, string text)
        {
            phone.Do($"type {NumberOf(EntryLineAfter(phone, label))} {text}");
        }

        /// <summary>
        /// The text of the first entry printed after the line with the label.
        /// </summary>
        public static string EntryAfter(this Phone phone, string label)
        {
            var line = EntryLineAfter(phone, label);
            return line.Substring(line.IndexOf(": ", StringComparison.Ordinal) + 2);
        }

        private static string EntryLineAfter(Phone phone, string label)
        {
            phone.Find(label);
            return phone.Screen.Split('\n').SkipWhile(x => !(x.StartsWith("[") && x.Contains(label))).Skip(1)
                .First(x => Regex.IsMatch(x, @"^\[\d+\] +entry"));
        }

        /// <summary>
        /// Signs in and opens a product as a user reaches it: Sites, the site (found by name), its
        /// Products tab, the product's row.
        /// </summary>
        public static Phone OpenProduct(PhoneFixture fixture, string user, string site, string installationId)
        {
            var phone = Phone.Start(fixture);
            phone.SignIn(user);
            phone.Tap("Sites list");
            phone.Type("] search", site);
            phone.Tap("tap: " + site);
            phone.Tap("| Products");
            phone.Tap("| " + installationId);
            Assert.Contains("> ProductDetailsPage", phone.Screen);
            return phone;
        }

        /// <summary>
        /// The external new-site form: name, country Poland, city, address and zip code.
        /// </summary>
        public static void FillNewSite(this Phone phone, string name, string city, string address, string zip)
        {
            phone.Do($"type {phone.Find("label: Name") + 2} {name}");
            phone.PickCountry("Poland");
            phone.Do($"type {phone.Find("label: City") + 2} {city}");
            phone.Do($"type {phone.Find("label: Address") + 2} {address}");
            phone.Do($"type {phone.Find("label: Zip code") + 2} {zip}");
        }

        /// <summary>
        /// The internal site registration form: site name, country Poland, city, address and, when given, the operator.
        /// </summary>
        public static void FillInternalSite(this Phone phone, string name, string city, string address, string operatorName = null)
        {
            phone.Do($"type {phone.Find("label: Site name") + 2} {name}");
            phone.PickCountry("Poland");
            phone.Do($"type {phone.Find("label: City") + 2} {city}");
            phone.Do($"type {phone.Find("label: Address") + 2} {address}");
            if (operatorName != null)
                phone.Do($"type {phone.Find("label: Operator name") + 2} {operatorName}");
        }

        public static void PickCountry(this Phone phone, string country)
        {
            phone.Tap("tap: Country");
            phone.Tap("item: " + country);
        }
    }
}
