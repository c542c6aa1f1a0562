/*
 * Checks runtime permissions through the Plugin.Permissions API and requests them when they are
 * not yet granted. Each public method picks one permission kind and defers to one helper, which
 * reports true only when the final status is Granted.
 */
using System;
using System.Threading.Tasks;
using altavel.Services.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace altavel.Services.Implementations
{
	public class PermissionService : IPermissionService
	{
		public async Task<bool> VerifyContactsPermission()
		{
			return await VerifyPermission(Permission.Contacts);
		}

		public async Task<bool> VerifyCameraPermission()
		{
			return await VerifyPermission(Permission.Camera);
		}

		public async Task<bool> VerifyPhotosPermission()
		{
			return await VerifyPermission(Permission.Photos);
		}

		public async Task<bool> VerifyLocationPermission()
		{
			return await VerifyPermission(Permission.Location);
		}

		public async Task<bool> VerifyStoragePermission()
		{
			return await VerifyPermission(Permission.Storage);
		}

		/// <summary>
		/// Asks the user only when the current status is not Granted; if the request result lacks
		/// this permission, the earlier checked status decides the answer.
		/// </summary>
		async Task<bool> VerifyPermission(Permission permission)
		{
			var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

			if (status != PermissionStatus.Granted)
			{
				var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
				if (results.ContainsKey(permission))
					status = results[permission];
			}

			return status == PermissionStatus.Granted;
		}
	}
}
