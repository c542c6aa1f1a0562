/*
 * Lets the user pick one date for a caller-supplied DateInputNavigationModel. Init parses the
 * model's Date string to seed SelectedDate. Accepting writes the picked date back into the same
 * model instance, reformatted, and returns that model through PopPopup. Closing returns null
 * instead.
 */
using Acr.UserDialogs;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class DateInputPopupViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;
        private DateTime _selectedDate;
        private DateInputNavigationModel _navModel;

        public DateInputPopupViewModel(INavigationService navigationService,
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

            // The caller must pass a DateInputNavigationModel. Any other object makes NavModel
            // null, and Date is read from it on the next line.
            NavModel = data as DateInputNavigationModel;

            // TryParse uses the current culture. An empty, null or unparseable Date falls back to
            // today's date, so the picker always starts on a valid day.
            if (DateTime.TryParse(NavModel.Date, out DateTime date))
            {
                SelectedDate = date;
            }
            else
            {
                SelectedDate = DateTime.Today;
            }
        }

        private async Task ExecuteAcceptTextCommand()
        {
            // The date is stored as a four-digit year, two-digit month and two-digit day joined by
            // hyphens, whatever format it arrived in.
            NavModel.Date = SelectedDate.ToString("yyyy-MM-dd");
            await NavigationService.PopPopup(NavModel, true);
        }
        private void ExecuteClosePopupCommand()
        {
            // Passing null tells the caller nothing was chosen, while accepting returns the model.
            NavigationService.PopPopup(null, true);
        }

        public DateInputNavigationModel NavModel
        {
            get { return _navModel; }
            set { SetProperty(ref _navModel, value); }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value); }
        }

        public Command ClosePopupCommand { get; set; }

        public Command AcceptTextCommand { get; set; }
    }

    /// <summary>
    /// Title and DateInputType are carried through unchanged; this view model only reads and
    /// rewrites Date.
    /// </summary>
    public class DateInputNavigationModel
    {
        public string Date { get; set; }
        public string Title { get; set; }
        public DateInputType DateInputType { get; set; }
    }
}
