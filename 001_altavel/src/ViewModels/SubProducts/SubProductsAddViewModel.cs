using System.Collections.Generic;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;

namespace altavel.ViewModels.SubProducts
{
    /// <summary>
    /// Adds a child product under an installed product or a location.
    /// </summary>
    public class SubProductsAddViewModel : BasePageViewModel
    {
        public SubProductsAddViewModel(INavigationService navigationService, ISettingsService settingsService)
            : base(navigationService, settingsService)
        {
        }

        /// <summary>
        /// What the sub-products list and the location tree pass when a child is to be added.
        /// </summary>
        public class AddProductToSubproductNavigationModel
        {
            public string ParentName { get; set; }
            public string ParentId { get; set; }
            public string ParentCid { get; set; }
            public bool IsTopLevel { get; set; }
            public List<string> SubstructureCids { get; set; }
            public List<SubProductsListViewModel.SubStructureItem> Substructure { get; set; }
        }
    }
}
