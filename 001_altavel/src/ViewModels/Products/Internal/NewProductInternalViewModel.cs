using altavel.Models.Drafts;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;

namespace altavel.ViewModels.Products.Internal
{
    /// <summary>
    /// Registers a new installed product on a site, for internal users.
    /// </summary>
    public class NewProductInternalViewModel : BasePageViewModel
    {
        public NewProductInternalViewModel(INavigationService navigationService, ISettingsService settingsService)
            : base(navigationService, settingsService)
        {
        }

        /// <summary>
        /// A product form saved to be finished later.
        /// </summary>
        public class NewProductInternalDraft : Draft
        {
        }

        /// <summary>
        /// The product AddManyProductsPopup copies once per serial number.
        /// </summary>
        public class BaseProductToAdd
        {
            public string SerialNumber { get; set; }
            public int Quantity { get; set; }
            public string CCCode { get; set; }
            public string FoundCid { get; set; }
            public string Comment { get; set; }
            public string ManufacturingDate { get; set; }
            public string CommissioningDate { get; set; }
            public string PGCode { get; set; }
            public string StatusCode { get; set; }
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public double? Altitude { get; set; }
            public string InstallationId { get; set; }
        }
    }
}
