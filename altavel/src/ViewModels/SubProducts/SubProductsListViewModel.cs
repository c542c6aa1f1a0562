/*
 * Shows one installed product with its parent and its sub-installations, and starts adding
 * sub-products. Init or ReverseInit receives either a ProductDetailsInternal or an installation id
 * string, and an id is resolved through IProductService. SetProductDetails then stores the details
 * and parses the product structure JSON into SubStructureItem trees, collecting product labels. It
 * then loads the children and, when a parent id exists, the parent. Those collected labels and the
 * parsed structure are passed to SubProductsAddViewModel for both add commands. Selecting a child,
 * or going to the parent, opens another instance of this view model with that installation id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.SpecialTools;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace altavel.ViewModels.SubProducts
{
	public class SubProductsListViewModel : BasePageViewModel
	{
		readonly IProductService _productService;
		readonly IUserDialogs _userDialogs;
		/// <summary>
		/// Labels of every "product" node found in the parsed structure, each stored once. The list
		/// is created once in the constructor and only appended to, so labels from every structure
		/// loaded into this instance accumulate.
		/// </summary>
		List<string> _cidsFromSubStructure;

		ProductDetailsInternalOutput.ProductDetailsInternal _currentProductDetails;
		ProductDetailsInternalOutput.ProductDetailsInternal _parentProductDetails;
		ObservableCollection<GetSubinstallationsOutput.SubInstallation> _children;
		GetSubinstallationsOutput.SubInstallation _selectedChild;
		bool _childrenVisibility;
		/// <summary>
		/// The parsed structure tree. It is only set when ProductStructure is non-empty, so
		/// otherwise it keeps its previous value or null.
		/// </summary>
		List<SubStructureItem> _substructure;

        #region Constructor

        public SubProductsListViewModel(INavigationService navigationService,
		                                ISettingsService settingsService,
                                        IProductService productService, IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _productService = productService;
            _userDialogs = userDialogs;
            _cidsFromSubStructure = new List<string>();

			AddChildToChildCommand = new Command<GetSubinstallationsOutput.SubInstallation>((child) => { ExecuteAddChildToChildCommand(child); });
			AddChildToCurrentProductCommand = new Command(() => { ExecuteAddChildToCurrentProductCommand(); });
			GoToParentCommand = new Command(() => { ExecuteGoToParentCommand(); });
			ChildMoreDetailsCommand = new Command<GetSubinstallationsOutput.SubInstallation>((child) => { ExecuteChildMoreDetailsCommand(child); });

            ScreenNameAnalytics = "Subproducts list";
			AppBarText = AppResources.SubproductsListText;
        }

        #endregion Constructor

        #region Methods

        public override void Init(object data)
        {
			base.Init(data);

			// A details object is used directly, and a string is treated as an installation id and
			// fetched. Null or any other type loads nothing.
			if(data is ProductDetailsInternalOutput.ProductDetailsInternal)
			{
				//We get details as object
				ProductDetailsInternalOutput.ProductDetailsInternal details = data as ProductDetailsInternalOutput.ProductDetailsInternal;
				SetProductDetails(details);
			}
			else if(data is string)
			{
				//We get details by id
				GetDetails(data as string);
			}
        }

		public override void ReverseInit(object data)
		{
			base.ReverseInit(data);

			// A string id loads that installation. Otherwise, if details are already loaded, the
			// current installation is reloaded by its InstallationId, so the children list picks
			// up any sub-products added meanwhile.
			if(data is string)
			{
				GetDetails(data as string);
			}
			else if(CurrentProductDetails != null)
			{
				GetDetails(CurrentProductDetails.InstallationId);
			}
		}

		async Task GetDetails(string id)
		{
			// The loading dialog stays up until the using block ends, which is after the request
			// completes.
			using (_userDialogs.Loading(AppResources.LoadingText))
			{
				ProductDetailsInternalOutput details = await _productService.GetProductDetailsInternal(id, UserEmail);

				// A null response or null Item leaves the current details, children and parent
				// unchanged.
				if (details != null && details.Item != null)
				{
					SetProductDetails(details.Item);
				}
			}
		}

		async Task SetProductDetails(ProductDetailsInternalOutput.ProductDetailsInternal details)
		{
			CurrentProductDetails = details;
			// The app bar shows the product name instead of the generic list title set in the
			// constructor.
			AppBarText = CurrentProductDetails.ProductName;

			if(!string.IsNullOrEmpty(details.ProductStructure))
			{
				GetCidsFromSubstructure(details.ProductStructure);
			}
			
			InitChildren(CurrentProductDetails.InstallationId);

			// The parent is only fetched when a parent id exists. Otherwise ParentProductDetails
			// keeps its previous value, and GoToParent warns when it is null.
			if(!string.IsNullOrEmpty(CurrentProductDetails.ParentInstallationId))
			{
				InitParent(CurrentProductDetails.ParentInstallationId);
			}
		}

		async Task InitParent(string parentId)
		{
			using (_userDialogs.Loading(AppResources.LoadingText))
			{
				ProductDetailsInternalOutput details = await _productService.GetProductDetailsInternal(parentId, UserEmail);

				if (details != null && details.Item != null)
				{
					ParentProductDetails = details.Item;
				}
			}
		}

		void GetCidsFromSubstructure(string substructure)
		{
			// The JSON is expected to be an array of nodes with id, type, label and children keys,
			// matching SubStructureItem.
			List<SubStructureItem> input = JsonConvert.DeserializeObject<List<SubStructureItem>>(substructure);
			_substructure = input;

			GetCids(input);
		}

		/// <summary>
		/// Walks the tree depth first. For example, a product "A" whose children are a product "A"
		/// and a node of another type labelled "B" adds only "A". The repeat is skipped by Contains
		/// and "B" is not a product.
		/// </summary>
		void GetCids(List<SubStructureItem> items)
		{
			foreach(var item in items)
			{
				if(item.Type == "product")
				{
					if(!_cidsFromSubStructure.Contains(item.Label))
					{
						_cidsFromSubStructure.Add(item.Label);
					}
				}

				// Recursion stops at nodes whose Children is null or empty.
				if(item.Children != null && item.Children.Count > 0)
				{
					GetCids(item.Children);
				}
			}
		}

		async Task InitChildren(string id)
		{
			GetSubinstallationsOutput subinstallations = new GetSubinstallationsOutput();

			using (_userDialogs.Loading(AppResources.LoadingText))
			{
				subinstallations = await _productService.GetSubinstallations(id, UserEmail, 1, 200);
			}

			// A missing response or null Items leaves the previous Children in place instead of
			// clearing it.
			if(subinstallations == null || subinstallations.Items == null)
				return;
			
			Children = new ObservableCollection<GetSubinstallationsOutput.SubInstallation>(subinstallations.Items);
		}

		void ExecuteAddChildToCurrentProductCommand()
		{
			SubProductsAddViewModel.AddProductToSubproductNavigationModel data = new SubProductsAddViewModel.AddProductToSubproductNavigationModel();

			data.ParentName = CurrentProductDetails.ProductName;
			data.ParentId = CurrentProductDetails.InstallationId;
			data.ParentCid = CurrentProductDetails.Cid;
			// The add page gets the shared list and tree, not copies.
			data.SubstructureCids = _cidsFromSubStructure;
			data.Substructure = _substructure;
			// The current product passes its own IsTopLevel, unlike the child case below, which
			// always passes false.
			data.IsTopLevel = CurrentProductDetails.IsTopLevel;

			NavigationService.NavigateTo<SubProductsAddViewModel>(data);
		}

		void ExecuteAddChildToChildCommand(GetSubinstallationsOutput.SubInstallation child)
		{
			SubProductsAddViewModel.AddProductToSubproductNavigationModel data = new SubProductsAddViewModel.AddProductToSubproductNavigationModel();

			data.ParentName = child.ProductName;
			data.ParentId = child.Id;
			data.ParentCid = child.Cid;
			data.SubstructureCids = _cidsFromSubStructure;
			data.Substructure = _substructure;
			//Each children of substructure is already assigned to parent installation
			data.IsTopLevel = false;

			NavigationService.NavigateTo<SubProductsAddViewModel>(data);
		}

		void ExecuteGoToParentCommand()
		{
			// Without loaded parent details or a parent installation id, a warning toast is shown
			// and nothing is navigated.
			if (ParentProductDetails == null || string.IsNullOrEmpty(ParentProductDetails.InstallationId))
			{
				ShowToast(AppResources.ParentDetailsNotFoundText, ToastDRAVEVIO.ToastType.Warning);
				return;
			}

			// Opens this same view model for the parent id, and RemovePageBetween is called right
			// after the navigation.
			NavigationService.NavigateTo<SubProductsListViewModel>(ParentProductDetails.InstallationId);
			NavigationService.RemovePageBetween();
		}

		void ExecuteChildMoreDetailsCommand(GetSubinstallationsOutput.SubInstallation child)
		{
			// A null child or one without an id shows a warning toast instead of opening
			// ProductDetailsViewModel.
			if(child == null || string.IsNullOrEmpty(child.Id))
			{
				ShowToast(AppResources.SubprodDetailsNotFoundText, ToastDRAVEVIO.ToastType.Warning);
				return;
			}

			NavigationService.NavigateTo<ProductDetailsViewModel>(child.Id);
		}

        #endregion Methods

        #region Properties

        public ProductDetailsInternalOutput.ProductDetailsInternal CurrentProductDetails
		{
			get => _currentProductDetails;
			set => SetProperty(ref _currentProductDetails, value);
		}

		public ProductDetailsInternalOutput.ProductDetailsInternal ParentProductDetails
		{
			get => _parentProductDetails;
			set => SetProperty(ref _parentProductDetails, value);
		}

		public ObservableCollection<GetSubinstallationsOutput.SubInstallation> Children
		{
			get => _children;
			set
			{
				SetProperty(ref _children, value);
				// The flag is only ever set to true here. A null or empty list leaves it at its
				// previous value.
				if(value != null && value.Count > 0)
				{
					ChildrenVisibility = true;
				}
			}
		}

		public GetSubinstallationsOutput.SubInstallation SelectedChild
		{
			get => _selectedChild;
			set
			{
				SetProperty(ref _selectedChild, value);
				if (value == null)
					return;

				// Navigates to the selected child's installation, using the same pattern as
				// GoToParent.
				NavigationService.NavigateTo<SubProductsListViewModel>(SelectedChild.Id);
				NavigationService.RemovePageBetween();

				// Resetting to null re-enters this setter, which returns at the null check, so the
				// bound selection is cleared without navigating again.
				SelectedChild = null;
			}
		}

		public bool ChildrenVisibility
		{
			get => _childrenVisibility;
			set => SetProperty(ref _childrenVisibility, value);
		}

		public Command<GetSubinstallationsOutput.SubInstallation> AddChildToChildCommand { get; set; }
		public Command<GetSubinstallationsOutput.SubInstallation> ChildMoreDetailsCommand { get; set; }
		public Command AddChildToCurrentProductCommand { get; set; }
		public Command GoToParentCommand { get; set; }

		#endregion Properties

		/// <summary>
		/// One node of the product structure JSON. Children holds nested nodes of the same shape,
		/// and GetCids reads Type and Label.
		/// </summary>
		public class SubStructureItem
		{
			[JsonProperty(PropertyName = "id")]
			public string Id { get; set; }

			[JsonProperty(PropertyName = "type")]
			public string Type { get; set; }

			[JsonProperty(PropertyName = "label")]
			public string Label { get; set; }

			[JsonProperty(PropertyName = "children")]
			public List<SubStructureItem> Children { get; set; }
		}
	}
}
