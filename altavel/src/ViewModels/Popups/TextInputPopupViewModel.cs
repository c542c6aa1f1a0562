/*
 * Edits one text value for a caller-supplied TextInputNavigationModel. Init seeds Text from the
 * model, and every change to Text recomputes SaveButtonEnabled. Accepting validates the text for
 * emptiness and the optional length limit, writes it back into the same model instance, and pops
 * that model. Closing returns null, so the caller's model is left untouched.
 */
using Acr.UserDialogs;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class TextInputPopupViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;
        private string _text;
        private TextInputNavigationModel _navModel;
        private bool _saveButtonEnabled;

        public TextInputPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService,
               IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            AcceptTextCommand = new Command(() => ExecuteAcceptTextCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);

            // The caller must pass a TextInputNavigationModel; otherwise NavModel is null and
            // reading Text on the next line fails.
            NavModel = data as TextInputNavigationModel;
            Text = NavModel.Text;
        }

        private async Task ExecuteAcceptTextCommand()
        {
            if (string.IsNullOrEmpty(Text))
            {
                _userDialogs.Alert(AppResources.YouHaveToFillAllText);
                return;
            }

            // A ValidationLength of zero or below disables the limit. With a limit of 100, 99
            // characters pass and 100 are rejected, and the alert appends the number 100.
            if (NavModel.ValidationLength > 0 && Text.Length >= NavModel.ValidationLength)
            {
                _userDialogs.Alert(AppResources.TextIsTooLongMax + NavModel.ValidationLength.ToString());
                return;
            }

            // Text is written back only after both checks pass, so a rejected edit never reaches
            // the caller's model.
            NavModel.Text = Text;
            await NavigationService.PopPopup(NavModel, true);
        }
        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        public TextInputNavigationModel NavModel
        {
            get { return _navModel; }
            set { SetProperty(ref _navModel, value); }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                SetProperty(ref _text, value);
                // The save button follows the same emptiness rule as the first check in
                // ExecuteAcceptTextCommand. The Init assignment also sets the initial state.
                SaveButtonEnabled = !string.IsNullOrEmpty(Text);
            }
        }

        public bool SaveButtonEnabled
        {
            get { return _saveButtonEnabled; }
            set { SetProperty(ref _saveButtonEnabled, value); }
        }

        public Command ClosePopupCommand { get; set; }

        public Command AcceptTextCommand { get; set; }
    }

    public class TextInputNavigationModel
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public TextInputType TextInputType { get; set; }
        /// <summary>
        /// Upper bound on Text length, checked as an exclusive limit; zero means unlimited.
        /// </summary>
        public int ValidationLength { get; set; }
    }
}
