/*
 * Shows a recommended service's details and attachments, and lets the user download an attachment.
 * Init picks a path from UserIsInternal. For internal users, the Id of the passed object is used
 * to fetch details and documents from the product and document services. For external users, the
 * passed service's own Attachments are shown directly. Each path fills its own bound collection
 * and empty flag, and internal documents are mapped into the same Attachment model.
 * DownloadAttachmentRSCommand leads to DownloadDocument, which checks storage permission, asks for
 * confirmation, saves the stream locally and opens it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Models;
using altavel.Models.Api;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Attachment = altavel.Models.Api.Product.Output.RecommendedServiceOutput.RecommendedService.Attachment;
using RecommendedService = altavel.Models.Api.Product.Output.RecommendedServiceOutput.RecommendedService;
using RecommendedServiceDetailsInternal = altavel.Models.Api.Product.Output.Internal.RecommendedServiceDetailsInternalOutput.RecommendedServiceDetailsInternal;
using DocumentInternal = altavel.Models.Api.Site.Output.DocumentInternalOutput.DocumentInternal;

namespace altavel.ViewModels
{
    public class RecommendedServiceViewModel : BasePageViewModel
    {
        #region Fields

        private readonly IUserDialogs _userDialogs;
        private readonly IDocumentService _documentService;
        /// <summary>
        /// Resolved through DependencyService instead of being passed into the constructor like the
        /// other services.
        /// </summary>
        private readonly IDownloadService _downloadService;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// External attachments copied from the passed service; replaced as a whole, never edited
        /// in place.
        /// </summary>
        private ObservableCollection<Attachment> _attachments;
        /// <summary>
        /// Internal attachments built from fetched documents; also replaced as a whole.
        /// </summary>
        private ObservableCollection<Attachment> _attachmentsInternal;
        private RecommendedService _recommendedService;
        private bool _noAttachmentsVisibility;
        private bool _noAttachmentsVisibilityInternal;
        private RecommendedServiceDetailsInternal _recommendedServiceDetailsInternal;

        #endregion

        #region Constructors
        public RecommendedServiceViewModel(INavigationService navigationService,
                                           ISettingsService settingsService,
                                           IUserDialogs userDialogs,
                                           IDocumentService documentService,
                                           IProductService productService,
                                           IPermissionService permissionService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _documentService = documentService;
            _downloadService = DependencyService.Get<IDownloadService>();
            _productService = productService;
            _permissionService = permissionService;
            ScreenNameAnalytics = "Recommended service details";
            AppBarText = AppResources.RSDetailsText;
            DownloadAttachmentRSCommand = new Command<Attachment>(attach => ExecuteDownloadAttachmentRSCommand(attach));
        }

        /// <summary>
        /// The payload comes from navigation. A null payload leaves both collections null and both
        /// empty flags false. The cast must match UserIsInternal, otherwise it throws
        /// InvalidCastException.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);
            if (data == null)
            {
                return;
            }
            if (UserIsInternal)
            {
                var recommendedService = (Models.Api.Product.Output.Internal.RecommendedServiceInternalOutput.RecommendedServiceInternal)data;
                // Not awaited, so Init returns while the details and documents are still loading.
                InitInternalData(recommendedService.Id);
            }
            else
            {
                RecommendedService = (RecommendedService)data;
                InitExternalData();
            }
        }
        /// <summary>
        /// One loading dialog covers both requests, first the details and then the documents.
        /// Documents are fetched even when the details request fails. The first instance created
        /// here is replaced by the awaited result.
        /// </summary>
        private async Task InitInternalData(string id)
        {
            var recommendedServiceDetailsInternal = new RecommendedServiceDetailsInternalOutput();
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                recommendedServiceDetailsInternal = await _productService.GetRecommendedServiceDetailsInternal(id, UserEmail);
                if (recommendedServiceDetailsInternal != null && recommendedServiceDetailsInternal.Item != null)
                {
                    RecommendedServiceDetailsInternal = recommendedServiceDetailsInternal.Item;
                }
                else
                {
                    // The error toast uses the response's Description; if the response itself is
                    // null, the message is null.
                    ShowToast(recommendedServiceDetailsInternal?.Description, Controls.ToastDRAVEVIO.ToastType.Error);
                }
                await GetDocumentsForRSInternal(id);
            }
        }
        /// <summary>
        /// A null result and an empty list both set the internal empty flag. On null,
        /// AttachmentsInternal keeps its previous value.
        /// </summary>
        private async Task GetDocumentsForRSInternal(string id)
        {
            var attchments = await _documentService.GetDocumentsPerTypeInternal(id, DocumentService.DocumentTypeInternal.RecommendedService);
            if (attchments == null)
            {
                NoAttachmentsVisibilityInternal = true;
                return;
            }

            var attachmentList = new List<Attachment>();
            foreach (DocumentInternal item in attchments)
            {
                // Mapping onto Attachment lets internal documents go through the same
                // DownloadDocument path by Id. FileCreationDate becomes CreationDate and
                // FileUpdateDate becomes LastModificationDate.
                attachmentList.Add(new Attachment
                {
                    Id = item.Id,
                    CreationDate = item.FileCreationDate,
                    Size = item.Size,
                    FileCategory = item.FileCategory,
                    Name = item.Name,
                    LastModificationDate = item.FileUpdateDate
                });
            }
            AttachmentsInternal = new ObservableCollection<Attachment>(attachmentList);

            if (AttachmentsInternal.Count == 0)
            {
                NoAttachmentsVisibilityInternal = true;
            }
        }
        /// <summary>
        /// Needs RecommendedService already set by Init. Null and empty Attachments both show the
        /// empty label; otherwise the list is copied into a new ObservableCollection.
        /// </summary>
        private void InitExternalData()
        {
            if (RecommendedService.Attachments != null)
            {
                Attachments = new ObservableCollection<Attachment>(RecommendedService.Attachments);
                if (Attachments.Count == 0)
                {
                    NoAttachmentsVisibility = true;
                }
            }
            else
            {
                NoAttachmentsVisibility = true;
            }
        }
        #endregion

        #region Methods
        private async Task ExecuteDownloadAttachmentRSCommand(Attachment attachment)
        {
            await DownloadDocument(attachment);
        }
        /// <summary>
        /// Order of steps: storage permission, a confirmation naming the file, the stream fetched
        /// by Id, local save, open, analytics event. A denied permission or a declined dialog
        /// returns without any message.
        /// </summary>
        public async Task DownloadDocument(Attachment document)
        {
            var hasStoragePermission = await _permissionService.VerifyStoragePermission();

            if (!hasStoragePermission)
            {
                return;
            }

            var filePath = string.Empty;
            if (string.IsNullOrEmpty(filePath))
            {
                var shouldDownload = await Application.Current.MainPage.DisplayAlert(AppResources.DownloadText, AppResources.AreYouSureToDownloadText + " " + document.Name + "?", AppResources.YesText, AppResources.NoText);
                if (shouldDownload)
                {
                    // The loading dialog is disposed when the using block ends, including the
                    // early return when the stream is null, which shows nothing to the user.
                    using (_userDialogs.Loading(AppResources.PleaseWaitText))
                    {
                        var stream = await _documentService.GetDocumentStream(document.Id);
                        if (stream == null)
                        {
                            return;
                        }
                        // The name without spaces is written back onto the attachment object, so
                        // anything later bound to this item sees it. For example, "Service
                        // Report.pdf" becomes "ServiceReport.pdf" before SaveFileLocally.
                        document.Name = document.Name.Replace(" ", string.Empty);
                        filePath = _downloadService.SaveFileLocally(stream, document.Name);
                        // Stores the saved location on the attachment for later use by the view or
                        // caller.
                        document.Path = filePath;
                        _downloadService.OpenFile(filePath);
                        // The event tags the user type as INTERNAL or EXTERNAL, using the same
                        // UserIsInternal check that Init branches on.
                        SendDetailedEvent("attachments_downloaded", "DOCUMENT", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
                    }
                }
            }
            else
            {
                _downloadService.OpenFile(filePath);
                SendEvent(nameof(DownloadDocument));
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// External and internal lists each have their own empty flag, so each can show its empty
        /// label on its own.
        /// </summary>
        public bool NoAttachmentsVisibility
        {
            get { return _noAttachmentsVisibility; }
            set
            {
                SetProperty(ref _noAttachmentsVisibility, value);
            }
        }
        public bool NoAttachmentsVisibilityInternal
        {
            get { return _noAttachmentsVisibilityInternal; }
            set
            {
                SetProperty(ref _noAttachmentsVisibilityInternal, value);
            }
        }
        public ObservableCollection<Attachment> Attachments
        {
            get { return _attachments; }
            set
            {
                SetProperty(ref _attachments, value);
            }
        }
        public ObservableCollection<Attachment> AttachmentsInternal
        {
            get { return _attachmentsInternal; }
            set
            {
                SetProperty(ref _attachmentsInternal, value);
            }
        }

        public RecommendedService RecommendedService
        {
            get { return _recommendedService; }
            set
            {
                SetProperty(ref _recommendedService, value);
            }
        }

        public RecommendedServiceDetailsInternal RecommendedServiceDetailsInternal
        {
            get { return _recommendedServiceDetailsInternal; }
            set
            {
                SetProperty(ref _recommendedServiceDetailsInternal, value);
            }
        }

        #endregion
        #region Commands
        /// <summary>
        /// Assigned once in the constructor; forwards the tapped Attachment to DownloadDocument.
        /// </summary>
        public Command<Attachment> DownloadAttachmentRSCommand { get; set; }
        #endregion
    }
}
