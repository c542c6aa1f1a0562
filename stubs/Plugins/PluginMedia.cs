// Stand-in for Xam.Plugin.Media (not served by any registry): picking a photo asks the host for a file (Xamarin.Essentials.StandIn.AskForFile, answered by `photo <file>` on the text screen) and returns it as is.
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly IMedia _current = new MediaImplementation();

        public static IMedia Current => _current;

        class MediaImplementation : IMedia
        {
            // A gallery exists when the host can be asked for a file.
            public bool IsPickPhotoSupported => StandIn.AskForFile != null;

            // The photo is not resized: PhotoSize is accepted and ignored.
            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var ask = StandIn.AskForFile;
                if (ask == null)
                    return null;
                var path = await ask("pick a photo");
                return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public enum PhotoSize
    {
        Medium,
        Full
    }
}
