/*
 * Enumerates text input kinds in the popups namespace, with two members, CustomerTag and
 * Description.
 */
using altavel.Services.Interfaces;
using altavel.Models;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
	public enum TextInputType { CustomerTag, Description }
}
