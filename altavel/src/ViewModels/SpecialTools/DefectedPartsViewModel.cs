/*
 * Collects the defective parts for a defect report and sends that report. Init receives the
 * DefectData built by ReportDefectViewModel, which holds the description, tool and user. Parts are
 * added one at a time via NewDefectedPartViewModel and removed after a confirmation dialog. Send
 * copies the current list into that same DefectData, passes it to ISpecialToolsService and then
 * opens ReportSummaryViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using altavel.Helpers;
using static altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.SpecialTools
{
    public class DefectedPartsViewModel : BasePageViewModel
    {
        readonly ISpecialToolsService _specialToolsReportsService;

        ObservableCollection<DefectedPart> _defectedPartsList;
        /// <summary>
        /// Report received in Init and completed in GenerateDefectReportModel. It stays null until
        /// Init receives a DefectData.
        /// </summary>
        DefectData _defectData;

        #region Constructor

        public DefectedPartsViewModel(INavigationService navigationService,
                                      ISettingsService settingsService,
                                      ISpecialToolsService specialToolsReportsService) : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "Defected parts";
            AppBarText = AppResources.DefectedPartsText;

            _specialToolsReportsService = specialToolsReportsService;
            DefectedPartsList = new ObservableCollection<DefectedPart>();

            // The page and view model pair is registered in the constructor, so it is in place
            // before AddDefectPartCommand can navigate to NewDefectedPartViewModel.
            navigationService.Register<NewDefectedPartPage, NewDefectedPartViewModel>();

            AddDefectPartCommand = new Command(() => { NavigationService.NavigateTo<NewDefectedPartViewModel>(null); });
            // The bound list item arrives as the command parameter, so the item row can identify
            // which part to delete.
            DeleteDefectedPartCommand = new Command<DefectedPart>((defectedPart) => { ExecuteDeleteDefectedPartCommand(defectedPart); });
            BackCommand = new Command(() => { NavigationService.GoBack(); });
            SendCommand = new Command(async () =>
            {
                try
                {
                    await SendRaport();
                }
                catch (Exception ex)
                {
                    // Any failure while building or sending shows its message and leaves the user
                    // on this page with the list unchanged, because navigation to the summary only
                    // happens after a successful send.
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        #endregion Constructor

        #region Methods

        public override void Init(object data)
        {
            base.Init(data);
            // The `as` cast yields null for any other type, so _defectData is null unless the
            // caller passed a DefectData.
            _defectData = (data as DefectData);
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data == null)
                return;

            // Only a DefectedPart is appended, and NewDefectedPartViewModel passes one to GoBack.
            // Other non-null values are ignored.
            if(data is DefectedPart)
            {
                DefectedPartsList.Add((DefectedPart)data);
                // IsEmptyListVisible is computed from Count and has no backing field, so it must
                // be re-raised after every add or remove for the empty-state view to refresh.
                RaisePropertyChanged(nameof(IsEmptyListVisible));
            }
        }

        async Task SendRaport()
        {
            SendEvent("SendRaport");

            DefectData defectData = await GenerateDefectReportModel();
            // The send is awaited before navigating, so a thrown error skips the summary page.
            await _specialToolsReportsService.SendDefectReportAsync(defectData);

            await NavigationService.NavigateTo<ReportSummaryViewModel>();
        }

        async Task ExecuteDeleteDefectedPartCommand(DefectedPart part)
        {
            // The prompt is the resource text, a space, the part name and a question mark. For a
            // part named "Valve" it ends in " Valve?".
            bool answer = await App.Current.MainPage.DisplayAlert(AppResources.InfoText, AppResources.AreYouSureToDeleteText + " " + part.Name + "?",
                                       AppResources.YesText, AppResources.NoText);

            if (answer)
            {
                // Nothing is removed unless the user picks the Yes button.
                DefectedPartsList.Remove(part);
                RaisePropertyChanged(nameof(IsEmptyListVisible));
            }
		}

        public async Task<DefectData> GenerateDefectReportModel()
        {
            // ToList copies the current items into a new List. Later edits to the observable
            // collection do not change the list that is sent.
            var result = DefectedPartsList.ToList();

            // This modifies the DefectData object received in Init rather than a copy, so the
            // parts are attached to the same instance created by ReportDefectViewModel.
            _defectData.DefectedParts = result;
            return _defectData;
        }

        #endregion Methods

        #region Properties

        public ObservableCollection<DefectedPart> DefectedPartsList
        {
            get => _defectedPartsList;
            set => SetProperty(ref _defectedPartsList, value);
        }

        /// <summary>
        /// Returns true exactly when the list has zero parts. For example, after deleting the only
        /// part, Count is 0 and the empty-state view is shown.
        /// </summary>
        public bool IsEmptyListVisible { get => DefectedPartsList.Count == 0; }

        public Command DeleteDefectedPartCommand { get; set; }
        public Command AddDefectPartCommand { get; set; }
        public Command BackCommand { get; set; }
        public Command SendCommand { get; set; }

        #endregion Properties
    }
}
