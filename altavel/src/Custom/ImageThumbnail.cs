/*
 * Describes one image for display, holding ids, file paths, a document flag and an optional file
 * id, all fixed when the object is constructed. The constructor stores the values it is given and
 * also builds the ImageSource used to show the thumbnail.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace altavel.Custom
{
    public class ImageThumbnail
    {
        public string ThumbnailPath { get; }
        public string OriginalImagePath { get; }
        public virtual ImageSource ThumbnailSource { get; }
        public ICommand ImageTappedCommand { get; }
        public int ImageId { get; }
        public bool IsProductDocument { get; }
        public string FileId { get; }

        public ImageThumbnail(int productImageId, string originalImagePath, string thumbnailPath, bool isProductDocument = false, string fileId = null)
        {
            ThumbnailPath = thumbnailPath;
            OriginalImagePath = originalImagePath;
            ImageId = productImageId;
            // The thumbnail source is built once, from the thumbnail path only, so changing files
            // on disk later does not refresh it; the original path is kept only as text.
            ThumbnailSource = ImageSource.FromFile(thumbnailPath);
            IsProductDocument = isProductDocument;
            FileId = fileId;
        }
    }
}
