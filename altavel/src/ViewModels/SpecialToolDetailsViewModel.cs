namespace altavel.ViewModels
{
	using System.Collections.ObjectModel;
	using System.Threading.Tasks;
	using Acr.UserDialogs;
	using altavel.Services.Interfaces;
	using altavel.Services.Interfaces.Api;
	using altavel.Views.TabbedSpecialTools;
	using altavel.Models;
	using altavel.Models.Api.SpecialTools.Input;
	using altavel.Models.Api.SpecialTools.Output;
	using altavel.Resources;
	using altavel.ViewModels.SpecialTools;
	using Xamarin.Forms;
	using altavel.Data;

    /// <summary>
    /// Special tool details view model.
    /// </summary>
    public class SpecialToolDetailsViewModel : TabbedViewModel
	{
		private ISpecialToolsDocumentService _specialToolsDocumentService;
		private SpecialTool _specialTool;
		private object _productItemSelected;
        /// <summary>
        /// Starts empty rather than null so bindings have a list before InitDocuments finishes; it
        /// is replaced wholesale, not filled in place.
        /// </summary>
        private ObservableCollection<GetSpecialToolsDocumentsListOutput.SpecialToolDocument> _specialToolDocumentsList = new ObservableCollection<GetSpecialToolsDocumentsListOutput.SpecialToolDocument>();
        /// <summary>
        /// Starts true so the empty-state message shows until a non-empty list arrives; nothing
        /// here sets it back to true.
        /// </summary>
        private bool _noDocumentsVisibility = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="T:altavel.ViewModels.SpecialToolDetailsViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="settingsService">Settings service.</param>
        /// <param name="userDialogs">User dialogs.</param>
        /// <param name="documentService">Document service.</param>
        /// <param name="specialToolsDocumentService">Special tools document service.</param>
        /// <param name="userService">User service</param>
        /// <param name="downloadService">Download service</param>
        public SpecialToolDetailsViewModel(INavigationService navigationService,
                                           ISettingsService settingsService,
                                           IUserDialogs userDialogs,
                                           IDocumentService documentService,
                                           ISpecialToolsDocumentService specialToolsDocumentService,
                                           IUserService userService,
                                           IDownloadService downloadService,
										   IPermissionService permissionService)
            : base(navigationService,
                   settingsService,
                   userDialogs,
                   documentService,
                   userService,
                   downloadService,
                   permissionService)
        {
            _specialToolsDocumentService = specialToolsDocumentService;
            // Name reported with analytics events sent by the base view model.
            ScreenNameAnalytics = "Special tool details";
            AppBarText = AppResources.SpecialToolsDetailsText;
            // The async lambda is not awaited by Command, so errors thrown by navigation are not
            // surfaced to the caller.
            ReportAsDefectCommand = new Command(async () => await ReportAsDefect());
        }

		/// <summary>
		/// Raises the init event.
		/// </summary>
		/// <returns>The init.</returns>
		/// <param name="data">Data.</param>
		public async override void Init(object data)
		{
            // async void: the caller cannot await tabs or documents, so the page may render before
            // either is ready.
            base.Init(data);
            // A null or non-SpecialTool argument gives null here, and InitDocuments then throws
            // reading its fields.
            SpecialTool = data as SpecialTool;
            // Tabs are built before documents load, so both tabs exist even when the document
            // request fails or returns nothing.
            await CreateTabs(_specialTool);
            await InitDocuments(_specialTool);
        }

        /// <summary>
        /// Creates the tabs.
        /// </summary>
        /// <returns>The tabs.</returns>
        /// <param name="specialTool">Special tool.</param>
        public async Task CreateTabs(SpecialTool specialTool)
        {
            var listOfViews = new System.Collections.Generic.List<TabbedMenuModel>();

            TabbedMenuModel productDetailsItem = new TabbedMenuModel
            {
                ViewContent = new SpecialToolsDetails(),
                ActiveIconSource = StaticImageManager.ActiveSpecialToolsIcon,
                InActiveIconSource = StaticImageManager.InActiveSpecialToolsIcon,
                Name = "Details",
                IsActive = true
            };


            TabbedMenuModel documentItem = new TabbedMenuModel
            {
                ViewContent = new SpecialToolsDocuments(),
                ActiveIconSource = StaticImageManager.ActiveDocumentIcon,
                InActiveIconSource = StaticImageManager.InActiveDocumentIcon,
                Name = "Documents"
            };

            // Order of adding sets the tab order: details first, documents second.
            listOfViews.Add(productDetailsItem);
            listOfViews.Add(documentItem);
            // Assigned as a whole list because ListOfViews raises change only on assignment, not
            // on Add.
            ListOfViews = listOfViews;
        }

        /// <summary>
        /// Reports a special tool as defect.
        /// </summary>
        private async Task ReportAsDefect()
        {
            // The tool is passed as navigation data so the defect report screen knows which tool
            // is meant.
            await NavigationService.NavigateTo<ReportDefectViewModel>(SpecialTool, true);
        }

        /// <summary>
        /// Inits the documents.
        /// </summary>
        /// <returns>The documents.</returns>
        /// <param name="specialTool">Special tool.</param>
        public async Task InitDocuments(SpecialTool specialTool)
        {
            var input = new GetSpecialToolsDocumentsListInput
            {
                Category = specialTool.Category,
                Serial = specialTool.SerialNumber,
                Type = specialTool.Type
            };

            var specialToolDocumentsList = await _specialToolsDocumentService.GetSpecialToolDocumentList(input, UserEmail);

            // Null means the request gave nothing usable; the previous list and the empty-state
            // flag are left as they were.
            if (specialToolDocumentsList == null)
            {
                return;
            }

            SpecialToolDocumentsList = new ObservableCollection<GetSpecialToolsDocumentsListOutput.SpecialToolDocument>(specialToolDocumentsList);
            
            // An empty list leaves NoDocumentsVisibility true so the empty-state message stays.
            if (SpecialToolDocumentsList.Count > 0)
            {
                NoDocumentsVisibility = false;
            }

            // SetProperty above has already notified; this raises the same change a second time.
            RaisePropertyChanged(nameof(SpecialToolDocumentsList));
        }

        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        /// <value>The product.</value>
        public SpecialTool SpecialTool
        {
            get { return _specialTool; }
            set { SetProperty(ref _specialTool, value); }
        }

        /// <summary>
        /// Gets or sets the product item selected.
        /// </summary>
        /// <value>The product item selected.</value>
        public object ProductItemSelected
		{
			get { return _productItemSelected; }
			set
			{
				SetProperty(ref _productItemSelected, value);

				// Resetting to null re-enters this setter with null, which only stores it, so the
				// same item can be tapped again.
				if (value != null)
				{
					NavigationService.NavigateTo<ProductDetailsViewModel>(_productItemSelected, true);
					ProductItemSelected = null;
				}
			}
		}

        /// <summary>
        /// Gets or sets special tool documents list.
        /// </summary>
        /// <value>Special tool documents list.</value>
        public ObservableCollection<GetSpecialToolsDocumentsListOutput.SpecialToolDocument> SpecialToolDocumentsList
        {
            get { return _specialToolDocumentsList; }
            set { SetProperty(ref _specialToolDocumentsList, value); }
        }

        /// <summary>
		/// Gets or sets no documents visibility.
		/// </summary>
		/// <value>The no documents visibility.</value>
		public bool NoDocumentsVisibility
        {
            get
            {
                return _noDocumentsVisibility;
            }
            set
            {
                SetProperty(ref _noDocumentsVisibility, value);
            }
        }

        /// <summary>
        /// Gets or sets the report as defect command.
        /// </summary>
        /// <value>The report as defect command.</value>
        public Command ReportAsDefectCommand { get; set; }
    }
}
