/*
 * Gets an image from the gallery or the camera and returns a string asynchronously.
 */
using System.Threading.Tasks;

namespace altavel.Services.Interfaces
{
    public interface IPhotoPickerService
    {
        Task<string> GetGalleryImageAsync();
        Task<string> GetCameraImageAsync();
    }
}
