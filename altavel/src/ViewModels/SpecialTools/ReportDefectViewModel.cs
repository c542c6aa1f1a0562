/*
 * Lets the user describe either a suggestion or a defect for the special tool received in Init,
 * switching mode through IsToggledDefect. In suggestion mode the action button builds a
 * SuggestionData and sends it straight away, then opens ReportSummaryViewModel. In defect mode it
 * builds a DefectData without parts and navigates to DefectedPartsViewModel, where the parts are
 * added and the report is sent. Both report builders combine ContentValue, the stored tool and the
 * user info fetched from IUserService. They need Init to have received a SpecialTool first.
 */
using System;
using System.Threading.Tasks;
using altavel.Resources;
using Xamarin.Forms;
using altavel.Services.Interfaces;
using static altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput;
using static altavel.Models.Api.SpecialTools.Input.SuggestionReportSpecialToolsInput;
using altavel.Services.Interfaces.Api;
using altavel.Models;

namespace altavel.ViewModels.SpecialTools
{
    public class ReportDefectViewModel : Base.BasePageViewModel
    {
		/// <summary>
		/// The tool set in Init. It is null if Init received anything else, and then the report
		/// builders throw when reading it.
		/// </summary>
		altavel.Models.SpecialTool _specialTool;

        readonly IUserService _userService;
        readonly ISpecialToolsService _specialToolsReportsService;

        bool _isToggledDefect;
        string _contentValue;

        #region Constructor

        public ReportDefectViewModel(INavigationService navigationService,
									 ISettingsService settingsService,
                                     IUserService userService,
                                     IRestService restService,
                                     ISpecialToolsService specialToolsReportsService) : base(navigationService, settingsService)
        {
            _userService = userService;
            _specialToolsReportsService = specialToolsReportsService;

            ScreenNameAnalytics = "Suggestion";
            AppBarText = AppResources.SuggestionText;

            // Both commands go through RunWithAlert, so errors appear as an alert instead of
            // escaping the async command.
            SaveDescribeReportCommand = new Command(async () => { await RunWithAlert(AddDefectedParts); });
            SendSuggestionCommand = new Command(async () => { await RunWithAlert(GenerateAndSendRaport); });
            TypeOfAction = new Command((x) => ExecuteTypeOfAction(x));
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Awaits the given action and shows any exception message in an "Error" alert. This
        /// includes a null tool, a failed user lookup or a failed send, and in each case the user
        /// stays on this page.
        /// </summary>
        async Task RunWithAlert(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        async Task AddDefectedParts()
        {
            var data = await GenerateDefectReportModel();
            // The partial DefectData is the navigation argument. DefectedPartsViewModel.Init casts
            // it back and later fills its DefectedParts.
            await NavigationService.NavigateTo<DefectedPartsViewModel>(data);
        }

        public async Task<SuggestionData> GenerateSuggestionReportModel()
        {
            SendEvent("GenerateSuggestionReportModel");

			// User details are fetched again on every build, not cached in this view model.
			var userSession = await _userService.GetUserInfo();

			// Session fields are mapped onto the suggestion model's nested User type. PhoneNumber
			// becomes ContactNumber and LastName becomes Surname.
			altavel.Models.Api.SpecialTools.Input.SuggestionReportSpecialToolsInput.User user  = new altavel.Models.Api.SpecialTools.Input.SuggestionReportSpecialToolsInput.User
			{
				ContactNumber = userSession.PhoneNumber,
				Email = userSession.Email,
                CountryCode = userSession.CountryCode,
				Name = userSession.Name,
                Surname = userSession.LastName
			};

			altavel.Models.Api.SpecialTools.Input.SuggestionReportSpecialToolsInput.SpecialTool specialTool = new altavel.Models.Api.SpecialTools.Input.SuggestionReportSpecialToolsInput.SpecialTool
			{
				Category = _specialTool.Category,
				CreationDate = DateTime.Now.ToString(),
				SerialNumber = _specialTool.SerialNumber,
				Type = _specialTool.Type
			};

            return new SuggestionData
            {
                Suggestion = ContentValue,
                SpecialTool = specialTool,
				User  = user
			};
        }

        /// <summary>
        /// Builds the same user and tool data as the suggestion builder, but into the defect
        /// model's nested types. DefectedParts is left for DefectedPartsViewModel to fill.
        /// </summary>
        public async Task<DefectData> GenerateDefectReportModel()
        {
            SendEvent("GenerateDefectReportModel");

			var userSession = await _userService.GetUserInfo();
			altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput.User user  = new altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput.User
			{
				ContactNumber = userSession.PhoneNumber,
				Email = userSession.Email,
				CountryCode = userSession.CountryCode,
                Name = userSession.Name,
                Surname = userSession.LastName
            };

			altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput.SpecialTool specialTool = new altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput.SpecialTool
            {
                Category = _specialTool.Category,
                CreationDate = DateTime.Now.ToString(),
                SerialNumber = _specialTool.SerialNumber,
                Type = _specialTool.Type
            };
        
            return new DefectData
            {
                Content = ContentValue,
				SpecialTool = specialTool,
                User = user
            };
        }

        /// <summary>
        /// Sending is awaited before navigating, so a failed send stays on this page and shows the
        /// error through RunWithAlert.
        /// </summary>
        async Task GenerateAndSendRaport()
        {
            var data = await GenerateSuggestionReportModel();
            await _specialToolsReportsService.SendSuggestionReportAsync(data);

            await NavigationService.NavigateTo<ReportSummaryViewModel>();
        }

        void ExecuteTypeOfAction(object x)
        {
			// The command parameter must be a string or null. "Defect" turns defect mode on, and
			// any other string or null turns it off. A non-string argument makes the cast throw
			// InvalidCastException.
			IsToggledDefect = (string)x == "Defect";
        }

        public override void Init(object data)
        {
            base.Init(data);
			// The `as` cast leaves _specialTool null when data is not an
			// altavel.Models.SpecialTool.
			_specialTool = data as altavel.Models.SpecialTool;
        }

        #endregion Methods

        #region Properties

        public bool IsToggledDefect
        {
            get => _isToggledDefect;
            set
            {
                _isToggledDefect = value;

                // ReportType, TextActionButton, DescriptionText and ActionButtonCommand have no
                // backing fields and derive from this flag. Each must be raised here, or bound
                // views keep the old mode's text and command.
                RaisePropertyChanged(nameof(IsToggledDefect));
                RaisePropertyChanged(nameof(ReportType));
                RaisePropertyChanged(nameof(TextActionButton));
                RaisePropertyChanged(nameof(DescriptionText));
                RaisePropertyChanged(nameof(ActionButtonCommand));

                // Keeps the analytics screen name in step with the mode. It starts as
                // "Suggestion", matching the flag's default of false.
                ScreenNameAnalytics = IsToggledDefect ? "Defect" : "Suggestion";
            }
        }

        public string ContentValue
        {
            get => _contentValue;
            set => SetProperty(ref _contentValue, value);
        }

        public string ReportType => IsToggledDefect ? "Report defect" : "Send suggestion";
        public string TextActionButton => IsToggledDefect ? "Next" : "Send";
        public string DescriptionText => IsToggledDefect ? "Please describe the defect." : "Please describe the suggestion.";

        /// <summary>
        /// One button serves both modes. True returns SaveDescribeReportCommand, which goes on to
        /// the parts list, and false returns SendSuggestionCommand, which sends immediately.
        /// </summary>
        public Command ActionButtonCommand => IsToggledDefect ? SaveDescribeReportCommand : SendSuggestionCommand;
        public Command SaveDescribeReportCommand { get; set; }
        public Command SendSuggestionCommand { get; set; }
        public Command TypeOfAction { get; set; }

        #endregion Properties
    }
}
