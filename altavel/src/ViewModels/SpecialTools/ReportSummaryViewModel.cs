/*
 * Final page after a suggestion or defect report is sent, offering two ways onward.
 * AnotherReportCommand opens SpecialToolsListViewModel to pick a tool for a new report, and
 * HomeCommand returns to the navigation root.
 */
using altavel.Resources;
using altavel.Services;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Xamarin.Forms;

namespace altavel.ViewModels.SpecialTools
{
    public class ReportSummaryViewModel : Base.BasePageViewModel
    {
        #region Constructor

        public ReportSummaryViewModel(INavigationService navigationService,
									  ISettingsService settingsService) : base(navigationService, settingsService)
        {
			ScreenNameAnalytics = "Report summary";
			AppBarText = AppResources.ReportSummaryText;

			AnotherReportCommand = new Command(() => { NavigationService.NavigateTo<SpecialToolsListViewModel>(); });
            HomeCommand = new Command(() => { NavigationService.GoBackToRoot(); });
        }

        #endregion Constructor

        #region Properties

        public Command AnotherReportCommand { get; set; }
        public Command HomeCommand { get; set; }

        #endregion Properties
    }
}
