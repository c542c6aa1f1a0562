/*
 * Lists the user's saved internal product drafts, newest first, for opening or deleting. It
 * mirrors the other drafts page but uses the internal draft type and storage key. It opens
 * NewProductInternalViewModel and deletes through the internal drafts update. Drafts are reloaded
 * from settings, keyed by the user's email, each time the page appears.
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
using altavel.ViewModels.Products.Internal;

using Xamarin.Forms;

using static altavel.ViewModels.Products.Internal.NewProductInternalViewModel;

namespace altavel.ViewModels.Drafts.Internal
{
    public class DraftsInternalViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;

        private ObservableCollection<NewProductInternalDraft> _productInternalDrafts;
        private bool _noDraftsVisibility;

        private NewProductInternalDraft _productDraftSelected;
        public NewProductInternalDraft ProductDraftSelected
        {
            get => _productDraftSelected;
            // Selecting a draft opens the internal product editor with it. The selection is then
            // reset to null, which re-enters this setter and stops at the null check.
            set
            {
                SetProperty(ref _productDraftSelected, value);
                if (value == null) return;

                NavigationService.NavigateTo<NewProductInternalViewModel>(ProductDraftSelected, true);
                ProductDraftSelected = null;
            }
        }

        public bool NoDraftsVisibility
        {
            get => _noDraftsVisibility;
            set => SetProperty(ref _noDraftsVisibility, value);
        }

        public ObservableCollection<NewProductInternalDraft> ProductInternalDrafts
        {
            get => _productInternalDrafts;
            set => SetProperty(ref _productInternalDrafts, value);
        }

        public Command<NewProductInternalDraft> DeleteCommand { get; set; }

        public DraftsInternalViewModel(INavigationService navigationService, ISettingsService settingsService, IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            // Replace removes "InternalViewModel" from "DraftsInternalViewModel", so analytics
            // records "Drafts", the same name the external drafts page uses.
            ScreenNameAnalytics = nameof(DraftsInternalViewModel).Split('`')[0].Replace("InternalViewModel", "");
            AppBarText = AppResources.DraftsText;

            DeleteCommand = new Command<NewProductInternalDraft>((draft) =>
            {
                // The returned task is not awaited. The method runs up to the confirm dialog, and
                // the remaining steps continue after the user answers.
                ExecuteDeleteCommand(draft);
            });
        }

        public override void Init(object data)
        {
            base.Init(data);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            InitDrafts();
        }

        private void InitDrafts()
        {
            // Read from the ProductInternalDrafts key for the current UserEmail; a null result
            // means nothing has been stored.
            var drafts = SettingsService.GetData<List<NewProductInternalDraft>>(PrefNames.ProductInternalDrafts, UserEmail);
            if (drafts != null)
            {
                // Most recently modified drafts come first.
                var orderedDrafts = drafts.OrderByDescending(x => x.DraftModified);
                ProductInternalDrafts = new ObservableCollection<NewProductInternalDraft>(orderedDrafts);
                NoDraftsVisibility = ProductInternalDrafts.Count == 0;
            }
            else NoDraftsVisibility = true;
        }

        private async Task ExecuteDeleteCommand(NewProductInternalDraft draft)
        {
            var result = await _userDialogs.ConfirmAsync($"{AppResources.AreYouSureToDeleteDraftText}", $"{AppResources.ConfirmText}", $"{AppResources.YesText}", $"{AppResources.CancelText}");
            // Canceling the dialog leaves both the visible list and stored drafts unchanged.
            if (!result) return;
            ProductInternalDrafts.Remove(draft);
            NoDraftsVisibility = ProductInternalDrafts.Count == 0;
            // The stored list is updated through the internal-drafts method with the DELETE
            // action, after the visible list has already dropped the item.
            SettingsService.UpdateDraftsArrayInternal(draft, UserEmail, PrefNames.ProductInternalDrafts, SettingsService.Action.DELETE);
        }
    }
}
