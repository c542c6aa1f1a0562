/*
 * Lists the user's saved product drafts, newest first, and lets the user open one or delete one.
 * The list is read again from the settings service, keyed by the user's email, each time the page
 * appears. Picking a draft opens NewProductViewModel with that draft. Deleting asks for
 * confirmation first, then removes the draft from the visible list and from stored settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.ViewModels.Products;

using Xamarin.Forms;

using static altavel.ViewModels.NewProductViewModel;

namespace altavel.ViewModels.Drafts
{
    public class DraftsViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;

        private ObservableCollection<NewProductDraft> _productInternalDrafts;
        private bool _noDraftsVisibility;

        private NewProductDraft _productDraftSelected;
        public NewProductDraft ProductDraftSelected
        {
            get => _productDraftSelected;
            // After navigating, the setter sets the selection back to null. That second call
            // returns early at the null check, and the reset lets the same row be picked again.
            set
            {
                SetProperty(ref _productDraftSelected, value);
                if (value == null) return;

                NavigationService.NavigateTo<NewProductViewModel>(ProductDraftSelected, true);
                ProductDraftSelected = null;
            }
        }

        public bool NoDraftsVisibility
        {
            get => _noDraftsVisibility;
            set => SetProperty(ref _noDraftsVisibility, value);
        }

        public ObservableCollection<NewProductDraft> ProductInternalDrafts
        {
            get => _productInternalDrafts;
            set => SetProperty(ref _productInternalDrafts, value);
        }

        public Command<NewProductDraft> DeleteCommand { get; set; }

        public DraftsViewModel(INavigationService navigationService, ISettingsService settingsService, IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            // The nameof result has no backtick, so Split keeps it whole, and Replace turns
            // "DraftsViewModel" into "Drafts".
            ScreenNameAnalytics = nameof(DraftsViewModel).Split('`')[0].Replace("ViewModel", "");
            AppBarText = AppResources.DraftsText;

            DeleteCommand = new Command<NewProductDraft>((draft) =>
            {
                // Runs off the UI thread. The collection and visibility updates after the confirm
                // dialog are posted back to the UI thread.
                Task.Run(async () =>
                {
                    await ExecuteDeleteCommand(draft);
                });
            });
        }

        public override void Init(object data)
        {
            base.Init(data);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Drafts are reloaded on every appearance, so a draft saved or changed on the editor
            // page shows up when the user comes back.
            InitDrafts();
        }

        private void InitDrafts()
        {
            // Drafts are stored per user, using the ProductDrafts key together with UserEmail.
            var drafts = SettingsService.GetData<List<NewProductDraft>>(PrefNames.ProductDrafts, UserEmail);
            
            if (drafts != null)
            {
                // Sorted by DraftModified in descending order, so the most recently changed draft
                // comes first.
                var orderedDrafts = drafts.OrderByDescending(x => x.DraftModified);
                ProductInternalDrafts = new ObservableCollection<NewProductDraft>(orderedDrafts);
                NoDraftsVisibility = ProductInternalDrafts.Count == 0;
            }
            else NoDraftsVisibility = true;
        }

        private async Task ExecuteDeleteCommand(NewProductDraft draft)
        {
            var result = await _userDialogs.ConfirmAsync($"{AppResources.AreYouSureToDeleteDraftText}", $"{AppResources.ConfirmText}", $"{AppResources.YesText}", $"{AppResources.CancelText}");
            // If the user cancels, neither the list nor the stored drafts change.
            if (!result) return;
            // The on-screen list is updated on the UI thread, so the row disappears at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                ProductInternalDrafts.Remove(draft);
                NoDraftsVisibility = ProductInternalDrafts.Count == 0;
            });
            // The stored copy is deleted through the external-drafts update with the DELETE
            // action, separately from the on-screen removal queued above.
            SettingsService.UpdateDraftsArrayExternal(draft, UserEmail, PrefNames.ProductDrafts, SettingsService.Action.DELETE);
        }
    }
}
