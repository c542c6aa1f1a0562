/*
 * Shows a service event's details and attachments through two paths chosen by UserIsInternal. For
 * internal users, Init takes the event id and InitInternalData loads the details from the product
 * service and the document list from the document service under one loading dialog. The documents
 * are mapped into AttachmentsInternal. For external users, Init receives the ServiceEvent itself
 * and copies its Attachments into Attachments. Each path sets its own "no attachments" flag for
 * the view. DownloadAttachmentCommand leads to DownloadDocument, which checks storage permission,
 * asks for confirmation, fetches the file stream, saves it locally and opens it.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using altavel.Controls;
using altavel.Models.Api.Product.Output.Internal;
using static altavel.Models.Api.Product.Output.Internal.ServiceEventDetailsInternalOutput;
using static altavel.Models.Api.Product.Output.ServiceEventOutput;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using DocumentService = altavel.Services.Implementations.Api.DocumentService;
using Document = altavel.Models.Api.Site.Output.DocumentOutput.Document;
using altavel.Services;

namespace altavel.ViewModels
{
    public class ServiceEventViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IDocumentService _documentService;
        private readonly IDownloadService _downloadService;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;

        private ServiceEventDetailsInternal _serviceEventDetailsInternal;
        private ObservableCollection<ServiceEvent.Attachment> _attachments;
        private ObservableCollection<ServiceEvent.Attachment> _attachmentsInternal;
        private ServiceEvent _serviceEvent;
        private bool _noAttachmentsVisibility;
        private bool _noAttachmentsVisibilityInternal;

        public ServiceEventViewModel(INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            IDocumentService documentService,
            IProductService productService,
            IPermissionService permissionService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _documentService = documentService;
            // Unlike the other services, the download service is resolved from Xamarin's
            // DependencyService rather than injected.
            _downloadService = DependencyService.Get<IDownloadService>();
            _productService = productService;
            _permissionService = permissionService;

            ScreenNameAnalytics = "Service event details";
            AppBarText = AppResources.ServiceEventText;

            // Built once in the constructor; the view binds each attachment row to this command
            // with the attachment as its parameter.
            DownloadAttachmentCommand = new Command<ServiceEvent.Attachment>(x =>
            {
                ExecuteDownloadAttachmentCommand(x);
            });
        }

        /// <summary>
        /// The data's type must match the user kind: the internal summary type for internal users
        /// and ServiceEvent for external users, otherwise the cast throws. Null data returns early
        /// and leaves both "no attachments" flags false.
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
                var serviceEventInternal = (altavel.Models.Api.Product.Output.Internal.ServiceEventInternalOutput.ServiceEventInternal)data;
                // The returned task is not awaited, so Init returns while loading continues and
                // the bound properties update as results arrive.
                InitInternalData(serviceEventInternal.Id);
            }
            else
            {
                ServiceEvent = (ServiceEvent)data;
                InitExternalData();
            }
        }

        private async Task InitInternalData(string id)
        {
            ServiceEventDetailsInternalOutput serviceEventOutput = new ServiceEventDetailsInternalOutput();
            // The dialog is disposed at the end of the using block, so it stays up through both
            // the details fetch and the document fetch.
            using (this._userDialogs.Loading(AppResources.LoadingText))
            {
                serviceEventOutput = await this._productService.GetServiceEventDetailsInternal(id, this.UserEmail);
                if (serviceEventOutput != null && serviceEventOutput.Item != null)
                {
                    ServiceEventDetailsInternal = serviceEventOutput.Item;
                } else
                {
                    // Reached also when serviceEventOutput itself is null, in which case the toast
                    // has no description.
                    ShowToast(serviceEventOutput?.Description, ToastDRAVEVIO.ToastType.Error);
                }
                // Documents are fetched even when the details call failed.
                await this.GetDocumentsForSEInternal(id);
            }
        }

        private async Task GetDocumentsForSEInternal(string id)
        {
            IList<altavel.Models.Api.Site.Output.DocumentInternalOutput.DocumentInternal> documents = await this._documentService.GetDocumentsPerTypeInternal(id, DocumentService.DocumentTypeInternal.ServiceEvent);
            // A null document list and an empty one both end with NoAttachmentsVisibilityInternal
            // true. For an empty list, AttachmentsInternal is also set to an empty collection.
            if (documents == null){
                NoAttachmentsVisibilityInternal = true;
            }
            else
            {
                List<ServiceEvent.Attachment> tempAttachments = new List<ServiceEvent.Attachment>();

                foreach (var item in documents)
                {
                    // The internal document fields FileCreationDate and FileUpdateDate map onto
                    // the attachment's CreationDate and LastModificationDate, so both user kinds
                    // share the same attachment type.
                    tempAttachments.Add(new ServiceEvent.Attachment() { 
                        Id = item.Id, 
                        CreationDate = item.FileCreationDate, 
                        Size = item.Size, 
                        FileCategory = item.FileCategory, 
                        Name = item.Name, 
                        LastModificationDate = item.FileUpdateDate
                    }); ;
                }

                AttachmentsInternal = new ObservableCollection<ServiceEvent.Attachment>(tempAttachments);

                if(AttachmentsInternal.Count == 0)
                {
                    NoAttachmentsVisibilityInternal = true;
                }
            }
        }

        private void InitExternalData()
        {
            // Null and empty attachment lists both show the "no attachments" state; only the
            // non-null case fills Attachments.
            if (ServiceEvent.Attachments != null)
            {
                Attachments = new ObservableCollection<ServiceEvent.Attachment>(ServiceEvent.Attachments);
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

        private async Task ExecuteDownloadAttachmentCommand(ServiceEvent.Attachment attachment)
        {
            await this.DownloadDocument(attachment);
        }

        /// <summary>
        /// Without storage permission, or if the user answers No, the method returns without
        /// downloading.
        /// </summary>
        public async Task DownloadDocument(ServiceEvent.Attachment document)
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                return;
            }

            string documentFilePath = string.Empty;

            if (string.IsNullOrEmpty(documentFilePath))
            {
                var answer = await Application.Current.MainPage.DisplayAlert(AppResources.DownloadText, $"{AppResources.AreYouSureToDownloadText} {document.Name}?", AppResources.YesText, AppResources.NoText);
                if (!answer)
                {
                    return;
                }
                using (this._userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    // A null stream ends the download silently, with no message; the loading
                    // dialog still closes.
                    var stream = await _documentService.GetDocumentStream(document.Id);
                    if (stream == null)
                    {
                        return;
                    }

                    // Spaces are removed from the attachment object itself, so "Service
                    // report.pdf" becomes "Servicereport.pdf" for the saved file and in any view
                    // bound to Name.
                    document.Name = document.Name.Replace(" ", string.Empty);
                  
                    documentFilePath = _downloadService.SaveFileLocally(stream, document.Name);
                    // The local path is kept on the attachment after the file is saved and opened.
                    document.Path = documentFilePath;
                    _downloadService.OpenFile(documentFilePath);
                    SendDetailedEvent("attachments_downloaded", "DOCUMENT", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
                }
            }
            else
            {
                _downloadService.OpenFile(documentFilePath);
                SendEvent("DownloadDocument");
            }
        }

        #region properties

        public bool NoAttachmentsVisibility
        {
            get => _noAttachmentsVisibility;
            set => SetProperty(ref _noAttachmentsVisibility, value);
        }

        public bool NoAttachmentsVisibilityInternal
        {
            get => _noAttachmentsVisibilityInternal;
            set => SetProperty(ref _noAttachmentsVisibilityInternal, value);
        }


        public ObservableCollection<ServiceEvent.Attachment> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        public ObservableCollection<ServiceEvent.Attachment> AttachmentsInternal
        {
            get => _attachmentsInternal;
            set => SetProperty(ref _attachmentsInternal, value);
        }

        public ServiceEvent ServiceEvent
        {
            get => _serviceEvent;
            set => SetProperty(ref _serviceEvent, value);
        }

        public ServiceEventDetailsInternal ServiceEventDetailsInternal
        {
            get => _serviceEventDetailsInternal;
            set => SetProperty(ref _serviceEventDetailsInternal, value);
        }

        public Command<ServiceEvent.Attachment> DownloadAttachmentCommand { get; set; }

        #endregion
    }
}
