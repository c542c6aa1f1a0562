/*
 * Checks contacts, camera, location, photos and storage permissions asynchronously, each returning
 * true or false.
 */
using System.Threading.Tasks;

namespace altavel.Services.Interfaces
{
    public interface IPermissionService
    {
        Task<bool> VerifyContactsPermission();
        Task<bool> VerifyCameraPermission();
        Task<bool> VerifyLocationPermission();
        Task<bool> VerifyPhotosPermission();
        Task<bool> VerifyStoragePermission();
    }
}
