/*
 * Builds a DefectedPart from four text fields the user fills in, and hands it back through
 * NavigationService.GoBack when saving. DefectedPartsViewModel then appends it to its list.
 */
using static altavel.Models.Api.SpecialTools.Input.DefectReportSpecialToolsInput;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.SpecialTools
{
	public class NewDefectedPartViewModel : BasePageViewModel
    {
        public NewDefectedPartViewModel(INavigationService navigationService,
                                        ISettingsService settingsService) : base(navigationService, settingsService)
        {
			ScreenNameAnalytics = "Part name";
			AppBarText = AppResources.PartNameText;

			SaveDefectedPartCommand = new Command(() => { SaveDefectedPart(); });
		}

		public override void Init(object data)
        {
            base.Init(data);
        }

		/// <summary>
		/// The fields are copied as entered, without validation. Amount stays a string, and fields
		/// left empty go into the part unchanged.
		/// </summary>
		void SaveDefectedPart()
        {
            SendEvent("SaveDefectedPart");

            var part = new DefectedPart
            {
                Name = PartName,
                Number = PartNumber,
                Amount = Amount,
                Comment = Comment
            };

            // The new part is passed as the GoBack argument. DefectedPartsViewModel.ReverseInit
            // accepts a DefectedPart as its data.
            NavigationService.GoBack(part);
        }

		/// <summary>
		/// These plain auto-properties raise no change notifications. They are only read when
		/// saving.
		/// </summary>
		public string PartName { get; set; }
		public string PartNumber { get; set; }
		public string Amount { get; set; }
		public string Comment { get; set; }

		public Command SaveDefectedPartCommand { get; set; }  
    }
}
