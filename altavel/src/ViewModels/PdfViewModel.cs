/*
 * Gives the user-manual screen its analytics name and otherwise relies wholly on the base page
 * view model's behavior.
 */
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;

namespace altavel.ViewModels
{
    public class PdfViewModel : BasePageViewModel
    {
        public PdfViewModel(INavigationService navigationService, ISettingsService settingsService)
               : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "User Manual";
        }
    }
}
