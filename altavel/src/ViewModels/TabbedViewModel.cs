/*
 * Base view model for tabbed detail screens. It holds the tab list that subclasses assign, the
 * screen title, a floating button that follows scroll direction, and two document download flows.
 * Both flows check storage permission first. They then load a per-user dictionary, stored under
 * PrefNames.DownloadedFiles, that maps a document id to a local path. If a path is found the file
 * is opened; if not, the user confirms, the file is fetched, and its path is recorded and saved.
 * Site documents are streamed through the document service, while special-tool documents are
 * downloaded from a URL with request headers.
 */
namespace altavel.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Net.Http;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using altavel.Services.Interfaces;
	using System.IO;
	using Acr.UserDialogs;
	using altavel.Resources;
	using altavel.Services.Interfaces.Api;
	using altavel.Services.Implementations;
	using altavel.ViewModels.Base;
	using altavel.Models.Api.SpecialTools.Output;
	using altavel.Models;

    /// <summary>
    /// Tabbed view model.
    /// </summary>
    public class TabbedViewModel : BasePageViewModel
	{
		private readonly IDownloadService _downloadService;
		private readonly IUserDialogs _userDialogs;
		private readonly IDocumentService _documentService;
		private readonly IUserService _userService;
		private readonly ISettingsService _settingsService;
		private readonly IPermissionService _permissionService;

        /// <summary>
        /// Assigned by subclasses such as the special-tool details view model, each item being one
        /// tab.
        /// </summary>
        private List<TabbedMenuModel> _listOfViews;
        private string _contentTitle;
		private string _scrollDirection;
		private object _documentItemSelected;
		private bool _floatingButtonIsVisible;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:altavel.ViewModels.TabbedViewModel"/> class.
		/// </summary>
		/// <param name="navigationService">Navigation service.</param>
		/// <param name="settingsService">Settings service.</param>
		/// <param name="userDialogs">User dialogs.</param>
		/// <param name="documentsService">Documents service.</param>
		/// <param name="userService">User service.</param>
		/// <param name="downloadService">Download service.</param>
		public TabbedViewModel(INavigationService navigationService,
						   ISettingsService settingsService,
						   IUserDialogs userDialogs,
						   IDocumentService documentsService,
						   IUserService userService,
						   IDownloadService downloadService,
						   IPermissionService permissionService) : base(navigationService, settingsService)
        {
			_downloadService = downloadService;
			_userDialogs = userDialogs;
			_documentService = documentsService;
			_userService = userService;
			_permissionService = permissionService;
			_settingsService = settingsService;
			// Both commands start their download tasks without awaiting them, so the UI is not
			// blocked and errors are not seen here.
			DownloadDocumentCommand = new Command<object>((x) => ExecuteDownloadDocumentCommand(x));
			SpecialToolDocumentItemSelectedCommand = new Command<object>((x) => ExecuteSpecialToolDocumentItemSelectedCommand(x));
        }

        /// <summary>
        /// Raises the init event.
        /// </summary>
        /// <returns>The init.</returns>
        /// <param name="data">Data.</param>
        public override void Init(object data)
		{
			base.Init(data);
		}

        /// <summary>
        /// Sets the title.
        /// </summary>
        /// <returns>The title.</returns>
        /// <param name="title">Title.</param>
        public void SetTitle(string title)
        {
            // The title only feeds the analytics screen name.
            ScreenNameAnalytics = title;
        }

		/// <summary>
		/// Downloads the document.
		/// </summary>
		/// <returns>The document.</returns>
		/// <param name="documentItemSelected">Document item selected.</param>
		public async Task DownloadDocument(object documentItemSelected)
		{
			// If permission is denied the method returns without a message.
			if (!await _permissionService.VerifyStoragePermission())
			{
				return;
			}

			// Expects a site DocumentOutput.Document; only its Id, Name and Path are used.
			var document = documentItemSelected as Models.Api.Site.Output.DocumentOutput.Document;
			string documentPath = string.Empty;

			// The cache is kept per UserEmail, so each user has their own download records on the
			// same device.
			var downloadedFileList = _settingsService.GetData<Dictionary<string, string>>(PrefNames.DownloadedFiles, UserEmail);
			if (downloadedFileList == null)
			{
				_settingsService.SaveData(new Dictionary<string, string>(), PrefNames.DownloadedFiles, UserEmail);
				downloadedFileList = new Dictionary<string, string>();
				downloadedFileList.Add(string.Empty, string.Empty);
			}

			if (downloadedFileList.ContainsKey(document.Id))
			{
				documentPath = downloadedFileList[document.Id];
			}

			// An empty path means this document has no recorded download, so the user is asked to
			// confirm, with the document name in the prompt.
			if (string.IsNullOrEmpty(documentPath))
			{
				var answer = await Application.Current.MainPage.DisplayAlert(AppResources.DownloadText, AppResources.AreYouSureToDownloadText + " " + document.Name + " " + AppResources.DocumentText + "?", AppResources.YesText, AppResources.NoText);
				if (!answer)
				{
					return;
				}
				using (_userDialogs.Loading(AppResources.PleaseWaitText))
				{
					var documentStreamContent = await _documentService.GetDocumentStream(document.Id);

					// With a null stream nothing is saved or recorded.
					if (documentStreamContent == null)
					{
						return;
					}

					// Spaces are removed from the item's Name itself before it is used as the file
					// name, so "Spec Sheet.pdf" becomes "SpecSheet.pdf", and the bound item shows
					// the new name too.
					document.Name = document.Name.Replace(" ", string.Empty);
					documentPath = _downloadService.SaveFileLocally(documentStreamContent, document.Name);
					document.Path = documentPath;
					downloadedFileList.Add(document.Id, document.Path);
					_downloadService.OpenFile(documentPath);

					// The dictionary is saved only after the file is written and opened, so an
					// earlier failure leaves the stored cache unchanged.
					_settingsService.SaveData(downloadedFileList, PrefNames.DownloadedFiles, UserEmail);

					// The analytics event records whether the downloading user is internal or
					// external.
					SendDetailedEvent("attachments_downloaded", "DOCUMENT", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
				}
			}
			else
			{
				// A document already downloaded is opened from its recorded path with no prompt.
				_downloadService.OpenFile(documentPath);
				SendEvent(nameof(DownloadDocument));
			}
		}

		/// <summary>
		/// Downloads special tool document.
		/// </summary>
		/// <returns>The special tool document.</returns>
		/// <param name="documentItemSelected">Document item selected.</param>
		public async Task DownloadSpecialToolDocument(object documentItemSelected, string email)
		{
			if (!await _permissionService.VerifyStoragePermission())
			{
				return;
			}

			var document = documentItemSelected as GetSpecialToolsDocumentsListOutput.SpecialToolDocument;
			string documentPath = string.Empty;

			// The cache key uses UserEmail, while the email parameter is used only for the request
			// headers.
			var downloadedFileList = _settingsService.GetData<Dictionary<string, string>>(PrefNames.DownloadedFiles, UserEmail);
			if (downloadedFileList == null)
			{
				_settingsService.SaveData(new Dictionary<string, string>(), PrefNames.DownloadedFiles, UserEmail);
				downloadedFileList = new Dictionary<string, string>();
				downloadedFileList.Add(string.Empty, string.Empty);
			}

			if (downloadedFileList.ContainsKey(document.FileId))
			{
				documentPath = downloadedFileList[document.FileId];
			}

            // Headers sent with the special-tool download request; DownloadFile receives them
            // together with the URL.
            var headersValues = new Dictionary<string, string>
            {
                { "Token", "YOUR_API_TOKEN" },
                { "Email", email },
                { "servisws.client", "YOUR_CLIENT_ID" },
            };

			if (string.IsNullOrEmpty(documentPath))
			{
				var answer = await Application.Current.MainPage.DisplayAlert(AppResources.DownloadText, AppResources.AreYouSureToDownloadText + " " + document.FileName + " " + AppResources.DocumentText + "?", AppResources.YesText, AppResources.NoText);
				if (!answer)
				{
					return;
				}
				using (_userDialogs.Loading(AppResources.PleaseWaitText))
				{
					// The document URL is built from the FileId alone.
					string uri = $"https://documents.vendor.example/stage/altavel1.1/Document.svc/getDocument/SpecialTools/{document.FileId}";
					document.FileName = document.FileName.Replace(" ", string.Empty);
					// DownloadFile returns the local path, which is kept on the item and in the
					// cache. Unlike DownloadDocument, this branch does not open the file after
					// downloading.
					document.Path = await _downloadService.DownloadFile(uri, document.FileName, headersValues);
					downloadedFileList.Add(document.FileId, document.Path);
					_settingsService.SaveData(downloadedFileList, PrefNames.DownloadedFiles, UserEmail);
				}
			}
			else
			{
				_downloadService.OpenFile(documentPath);
			}
		}

		/// <summary>
		/// Executes the download document command.
		/// </summary>
		/// <param name="documentSelected">Document selected.</param>
		private void ExecuteDownloadDocumentCommand(object documentSelected)
        {
            // A null selection, such as after a list reset, is ignored.
            if (documentSelected != null)
			{
				DownloadDocument(documentSelected);
			}
		}

		/// <summary>
		/// Executes the special tool document item selected command.
		/// </summary>
		/// <param name="document">Document.</param>
		private void ExecuteSpecialToolDocumentItemSelectedCommand(object document)
		{
			if (document != null)
			{
				// The signed-in user's email is passed as the header email.
				DownloadSpecialToolDocument(document, UserEmail);
			}
		}

		#region BINDING PROPERTIES

		/// <summary>
		/// Gets or sets the list of views.
		/// </summary>
		/// <value>The list of views.</value>
		public System.Collections.Generic.List<TabbedMenuModel> ListOfViews
        {
            get { return _listOfViews; }
            set
            {
                // Every assignment raises the change, even when the same list is set again.
                _listOfViews = value;
                RaisePropertyChanged(nameof(ListOfViews));
            }
        }

        /// <summary>
        /// Gets or sets the content title.
        /// </summary>
        /// <value>The content title.</value>
        public string ContentTitle
        {
            get { return _contentTitle; }
            set
            {
                _contentTitle = value;
                RaisePropertyChanged(nameof(ContentTitle));
				// Setting the title also updates the analytics screen name.
				SetTitle(ContentTitle);
			}
        }

        /// <summary>
        /// Gets or sets the document item selected.
        /// </summary>
        /// <value>The document item selected.</value>
        public object DocumentItemSelected
		{
			get { return _documentItemSelected; }
			set
			{
				// The selection starts a download and is then reset to null, so the same row can
				// be tapped again. That reset runs this setter again with null, which skips the
				// download.
				SetProperty(ref _documentItemSelected, value);

				if (value != null)
				{
					DownloadDocument(_documentItemSelected);
					DocumentItemSelected = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the scroll direction.
		/// </summary>
		/// <value>The scroll direction.</value>
		public string ScrollDirection
		{
			get { return _scrollDirection; }
			set
			{
				// The floating button is hidden while scrolling toward the end of the list and
				// shown for any other direction. It is worked out before the new direction is
				// stored.
				FloatingButtonIsVisible = value != Controls.ListViewScrollEvents.TowardsEnd;

				SetProperty(ref _scrollDirection, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if floating button is visible.
		/// </summary>
		/// <value>The floating button is visible.</value>
		public bool FloatingButtonIsVisible
		{
			get { return _floatingButtonIsVisible; }
			set
			{
				SetProperty(ref _floatingButtonIsVisible, value);
			}
		}

		/// <summary>
		/// Bound from list items, with the selected document passed as the parameter.
		/// </summary>
		public Command<object> DownloadDocumentCommand { get; set; }

		public Command<object> SpecialToolDocumentItemSelectedCommand { get; set; }

		#endregion BINDING PROPERTIES
	}
}
