// Stand-ins for the Android head's device services (no camera, speaker, OCR engine or Firebase here), registered the
// way a platform head registers them: OCR runs Debian's tesseract, the photo picker asks the screen for a file
// (`photo <file>`), audio and analytics print what they would do.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using altavel.Dependency;
using altavel.Services.Interfaces;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(Headless.TesseractOcr))]
[assembly: Dependency(typeof(Headless.PrintedAudio))]
[assembly: Dependency(typeof(Headless.PhotoPicker))]
[assembly: Dependency(typeof(Headless.BaseUrl))]
[assembly: Dependency(typeof(Headless.PrintedAnalytics))]

namespace Headless
{
    // Text recognition with `tesseract <png> stdout`; empty when tesseract is missing or fails.
    public class TesseractOcr : IOCRService
    {
        public async Task<string> ReadPhoto(SKBitmap image)
        {
            if (image == null)
                return "";
            var png = Path.Combine(Path.GetTempPath(), $"altavel-ocr-{Guid.NewGuid():N}.png");
            try
            {
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var file = File.Create(png))
                    data.SaveTo(file);
                var start = new ProcessStartInfo("tesseract")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                start.ArgumentList.Add(png);
                start.ArgumentList.Add("stdout");
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var errors = process.StandardError.ReadToEndAsync();
                    await process.WaitForExitAsync();
                    await errors;
                    return process.ExitCode == 0 ? (await output).Trim() : "";
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[device] OCR failed: " + e.Message);
                return "";
            }
            finally
            {
                File.Delete(png);
            }
        }
    }

    public class PrintedAudio : IAudio
    {
        public void PlayAudioFile(string fileName) => Console.WriteLine("[device] play " + fileName);
    }

    // Both the gallery and the camera are answered with a file the user names (`photo <file>`); null when cancelled.
    public class PhotoPicker : IPhotoPickerService
    {
        public Task<string> GetGalleryImageAsync() => Ask("pick a photo from the gallery");

        public Task<string> GetCameraImageAsync() => Ask("take a photo");

        static Task<string> Ask(string prompt) => StandIn.AskForFile?.Invoke(prompt) ?? Task.FromResult<string>(null);
    }

    // The folder the app's local web content is read from (Android: the assets folder).
    public class BaseUrl : IBaseUrl
    {
        public string Get() => AppContext.BaseDirectory;
    }

    public class PrintedAnalytics : IFirebaseAnalytics
    {
        public void SendEvent(string eventId, string userProp, string userData) =>
            Print(eventId, new Dictionary<string, string>(), userProp, userData);

        public void SendEvent(string eventId, string paramName, string value, string userProp, string userData) =>
            Print(eventId, new Dictionary<string, string> { [paramName ?? ""] = value }, userProp, userData);

        public void SendEvent(string eventId, IDictionary<string, string> parameters, string userProp, string userData) =>
            Print(eventId, parameters ?? new Dictionary<string, string>(), userProp, userData);

        static void Print(string eventId, IDictionary<string, string> parameters, string userProp, string userData)
        {
            var values = string.Concat(parameters.Select(p => $" {p.Key}={p.Value}"));
            Console.WriteLine($"[analytics] {eventId}{values} {userProp}={userData}");
        }
    }
}
