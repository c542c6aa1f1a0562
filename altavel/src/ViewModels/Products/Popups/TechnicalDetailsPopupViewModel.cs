/*
 * Shows a popup listing a product's technical details. Init receives either a product id, which is
 * fetched through the product service, or a ready list of details. Either way InitTechnicalData
 * fills Details, and NoDataVisibility turns on when nothing came back. The close command pops the
 * popup through the navigation service.
 */
using System;using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using altavel.ViewModels.Base;
using altavel.Services;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.Views.Products.Popups;
using static altavel.Models.Api.Product.Output.ProductOutput;
using static altavel.Models.Api.Product.Output.TechnicalDetailsOutput;
using altavel.Models.Api.Product.Output;
using Xamarin.Essentials;

namespace altavel.ViewModels.Products.Popups
{
	public class TechnicalDetailsPopupViewModel : BasePageViewModel
	{
		readonly IProductService _productService;
		#region Datas
		bool _noDataVisibility;
		ObservableCollection<TechnicalDetails> _details;
		#endregion
		public TechnicalDetailsPopupViewModel(
			INavigationService navigationService, ISettingsService settingsService,
			IProductService productService)
			: base(navigationService, settingsService)
		{
			_productService = productService;

			ClosePopupCommand = new Command(() => { ExecuteClosePopupCommand(); });
		}

		#region Override methods

		public override void Init(object data)
		{
			base.Init(data);

			// Any other data type leaves Details unset and NoDataVisibility false. The load is
			// started without being awaited, so both properties may change after Init returns.
			if (data is string)
				InitTechnicalData(data.ToString());
			else if (data is IList<TechnicalDetails>)
				InitTechnicalData(string.Empty, data as IList<TechnicalDetails>);
		}
		#endregion

		private async Task InitTechnicalData(string id, IList<TechnicalDetails> technicalDetailsList = null)
		{
			// A supplied list skips the service call, so the empty id passed along with a list is
			// never used.
			if (technicalDetailsList == null)
				technicalDetailsList = await _productService.GetTechnicalDetails(id);

			if (technicalDetailsList != null)
			{
				// A null result and an empty list both end with NoDataVisibility true; nothing
				// here sets it back to false.
				Details = new ObservableCollection<TechnicalDetails>(technicalDetailsList);
				if (Details.Count == 0)
					NoDataVisibility = true;
			}
			else
				NoDataVisibility = true;
		}

		private void ExecuteClosePopupCommand()
		{
			NavigationService.PopPopup();
		}

		#region Bindable properties

		public bool NoDataVisibility
		{
			get { return _noDataVisibility; }
			set { SetProperty(ref _noDataVisibility, value); }
		}
		public ObservableCollection<TechnicalDetails> Details
		{
			get { return _details; }
			set { SetProperty(ref _details, value); }
		}
		#endregion

		#region Popup Commands

		public Command ClosePopupCommand { get; set; }

		#endregion
	}
}
