/*
 * Shows one installation issue, with its details, its message thread and the documents attached to
 * it, and lets the user download an attachment. Init receives the IssueOutput.IssueItem chosen on
 * the previous page and starts InitIssueDetails without awaiting it. When online, details come
 * from an internal or an external service call, chosen by user type, and the attachments are
 * loaded after them. When offline, the details cached on the item are used, or a details object is
 * rebuilt from the item's own fields. Results go into bindable properties that the page observes:
 * IssueDetails, Messages, AttachmentsIssue and two empty-state flags. A download asks for storage
 * permission and a confirmation, then saves the stream to a local file and opens it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Models.Api.Site.Output;
using altavel.Resources;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class IssueDetailsViewModel : BasePageViewModel
    {
        private readonly IReportProductIssueService _reportProductIssueService;
        private readonly IDocumentService _documentService;
        private readonly IUserDialogs _userDialogs;
        private readonly IDownloadService _downloadService;
        private readonly IPermissionService _permissionService;

        private ObservableCollection<IssueDetailsOutput.InstallationIssueMessage> _messages;
        private IssueDetailsOutput.InstallationIssueDetails _issueDetails;
        /// <summary>
        /// Starts true, so the no-messages hint shows until a message list arrives. It stays true
        /// whenever Messages is never set, for example offline with a rebuilt details object.
        /// </summary>
        private bool _noMessagessFoundVisibility = true;
        private bool _noAttachmentsIssueVisibility;
        private ObservableCollection<IssueOutput.Attachment> _attachmentsIssue;
        public Command<IssueOutput.Attachment> DownloadAttachmentIssueCommand { get; set; }

        public IssueDetailsViewModel(INavigationService navigationService,
             ISettingsService settingsService,
             IReportProductIssueService reportProductIssueService,
             IUserDialogs userDialogs,
             IDocumentService documentService,
             IDownloadService downloadService,
             IPermissionService permissionService) : base(navigationService, settingsService)
        {
            _reportProductIssueService = reportProductIssueService;
            _documentService = documentService;
            _userDialogs = userDialogs;
            _downloadService = downloadService;
            _permissionService = permissionService;
            ScreenNameAnalytics = "Issue details";
            AppBarText = AppResources.IssueDetailsText;
            // The lambda discards the Task that ExecuteDownloadAttachmentCommand returns, so the
            // command returns at the first pending await inside the download.
            DownloadAttachmentIssueCommand = new Command<IssueOutput.Attachment>((attach) => ExecuteDownloadAttachmentCommand(attach));
            // Starts empty, so the attachment list has a non-null source before any document call,
            // and also when none is made.
            AttachmentsIssue = new ObservableCollection<IssueOutput.Attachment>();
        }
        public override void Init(object data)
        {
            base.Init(data);

            // data must be an IssueOutput.IssueItem or the cast throws. The call is not awaited,
            // so Init returns while the details are still loading.
            InitIssueDetails((IssueOutput.IssueItem)data);
        }

        /// <summary>
        /// Get issue details
        /// </summary>
        /// <param name="issueData"></param>
        /// <returns></returns>
        private async Task InitIssueDetails(IssueOutput.IssueItem issueData)
        {
            IssueDetailsOutput result = new IssueDetailsOutput();
            if (IsOnline)
            {
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    // Internal and external users go to different service calls, but both pass the
                    // same email and issue id.
                    if (UserIsInternal)
                    {
                        result = await _reportProductIssueService.GetIssueDetailsInternal(UserEmail, issueData.Id);
                    }
                    else
                    {
                        result = await _reportProductIssueService.GetIssueDetails(UserEmail, issueData.Id);
                    }
                }
                // "2" is the only code accepted here; any other code stops before the attachments
                // are loaded. A null result is left to the guard below.
                if (result != null && result.Code != "2")
                {
                    ShowToast(result.Description, ToastDRAVEVIO.ToastType.Error);
                    return;
                }
                //Get documents for issue
                await GetDocumentsForIssue(issueData.Id);
            }
            else
            {
                // Offline mode depends on details cached on the list item. When there are none, a
                // details object is built from the item's fields; it has no Messages list.
                result = issueData.IssueDetails;
                if (result == null)
                {
                    result = new IssueDetailsOutput();
                    result.Details = new IssueDetailsOutput.InstallationIssueDetails()
                    {
                        AttachmentsCount = issueData.AttachmentsCount,
                        Date = issueData.Date,
                        IsExternallyVisible = issueData.IsExternallyVisible,
                        Id = issueData.Id,
                        IsForCase = issueData.IsForCase,
                        Issue = issueData.Issue,
                        MessagesCount = issueData.MessagesCount,
                        UserEmail = issueData.UserEmail,
                        UserFirstName = issueData.UserFirstName,
                        UserLastName = issueData.UserLastName,
                    };
                }
            }
            if (result == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Error);
                return;
            }
            // A null Messages list leaves both the previous collection and the empty-state flag
            // untouched.
            if (result.Messages != null)
            {
                Messages = new ObservableCollection<IssueDetailsOutput.InstallationIssueMessage>(result.Messages);
                // For example, an issue with zero messages keeps the hint visible, and one with
                // three messages hides it.
                NoMessagessFoundVisibility = Messages.Count == 0;
            }
            IssueDetails = result.Details;

        }

        /// <summary>
        /// Get documents for issue
        /// </summary>
        private async Task GetDocumentsForIssue(string id)
        {
            IList<DocumentInternalOutput.DocumentInternal> issueAttachments;
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                issueAttachments = await _documentService.GetDocumentsPerTypeInternal(id, DocumentService.DocumentTypeInternal.InstallationIssue);
            }
            // A null list, such as from a failed call, and an empty list both set the
            // no-attachments flag. Nothing in this method resets the flag to false.
            if (issueAttachments == null)
            {
                NoAttachmentsIssueVisibility = true;
            }
            else
            {
                // Each internal document is mapped to the Attachment shape that DownloadDocument
                // takes, and its Id is kept for fetching the stream.
                var attachmentBo = new List<IssueOutput.Attachment>();
                foreach (var attachment in issueAttachments)
                {
                    attachmentBo.Add(new IssueOutput.Attachment()
                    {
                        Id = attachment.Id,
                        CreationDate = attachment.FileCreationDate,
                        Size = attachment.Size,
                        FileCategory = attachment.FileCategory,
                        Name = attachment.Name,
                        LastModificationDate = attachment.FileUpdateDate
                    });
                }
                // Replacing the whole collection raises one property change rather than one per
                // added item.
                AttachmentsIssue = new ObservableCollection<IssueOutput.Attachment>(attachmentBo);

                if (AttachmentsIssue.Count == 0)
                {
                    NoAttachmentsIssueVisibility = true;
                }
            }
        }

        /// <summary>
        /// CMD For download attach
        /// </summary>
        /// <param name="attachment"></param>
        private async Task ExecuteDownloadAttachmentCommand(IssueOutput.Attachment attachment)
        {
            await DownloadDocument(attachment);
        }

        /// <summary>
        /// Download documents when tapped
        /// </summary>
        /// <param name="document"></param>
        public async Task DownloadDocument(IssueOutput.Attachment document)
        {
            //Verify if permissions are given for storage

            var permissions = await _permissionService.VerifyStoragePermission();
            // Without storage permission the tap ends with no message from this method; any prompt
            // is left to the permission service.
            if (!permissions)
            {
                return;
            }

            string path = string.Empty;

            if (string.IsNullOrEmpty(path))
            {
                // The confirmation shows the name as received, before spaces are stripped further
                // down.
                var answer = await Application.Current.MainPage.DisplayAlert(AppResources.DownloadText,
                    AppResources.AreYouSureToDownloadText + " " + document.Name + "?",
                    AppResources.YesText, AppResources.NoText);

                if (answer)
                {
                    using (_userDialogs.Loading(AppResources.PleaseWaitText))
                    {
                        var stream = await _documentService.GetDocumentStream(document.Id);
                        // A null stream ends the download with no message and no analytics event.
                        if (stream == null)
                        {
                            return;
                        }
                        // Spaces are removed before saving, e.g. "Site plan.pdf" becomes
                        // "Siteplan.pdf". The Attachment object itself is changed, so the bound
                        // list then shows the stripped name.
                        document.Name = document.Name.Replace(" ", string.Empty);
                        path = _downloadService.SaveFileLocally(stream, document.Name);
                        // The local path of the saved file is stored on the same attachment
                        // object.
                        document.Path = path;

                        _downloadService.OpenFile(path);
                        // This event is logged only after the file has been saved and handed to
                        // OpenFile.
                        SendDetailedEvent("attachments_downloaded", "DOCUMENT", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
                    }
                    return;
                }
                else
                {
                    return;
                }
            }
            else
            {
                _downloadService.OpenFile(path);
            }
            SendEvent("DownloadDocument");
        }


        #region DataBinding Properties

        public IssueDetailsOutput.InstallationIssueDetails IssueDetails
        {
            get { return _issueDetails; }
            set { SetProperty(ref _issueDetails, value); }
        }
        public ObservableCollection<IssueDetailsOutput.InstallationIssueMessage> Messages
        {
            get { return _messages; }
            set { SetProperty(ref _messages, value); }
        }

        public bool NoMessagessFoundVisibility
        {
            get { return _noMessagessFoundVisibility; }
            set { SetProperty(ref _noMessagessFoundVisibility, value); }
        }
        public bool NoAttachmentsIssueVisibility
        {
            get { return _noAttachmentsIssueVisibility; }
            set { SetProperty(ref _noAttachmentsIssueVisibility, value); }
        }
        public ObservableCollection<IssueOutput.Attachment> AttachmentsIssue
        {
            get { return _attachmentsIssue; }
            set { SetProperty(ref _attachmentsIssue, value); }
        }

        #endregion
    }
}
