/*
 * Offers every RunningStatus by its full name and returns the chosen status's short name once one
 * is picked. Init loads the names. Setting SelectedStatus converts the name back through
 * StatusHelpers and pops the popup with it. No close command is created and the dialog service
 * passed in is not kept, so picking a status is the only way this class closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using altavel.Enums;
using altavel.Helpers;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class ChangeStatusPopupViewModel : BasePageViewModel
    {
        #region Fileds

        private ObservableCollection<string> _statuses;

        private string _selectedStatus;
        #endregion

        #region Constructor

        public ChangeStatusPopupViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs) : base(navigationService, settingsService)
        {

        }


        #endregion

        #region Public

        public override void Init(object data)
        {
            base.Init(data);
            LoadStatuses();


        }
        #endregion

        #region Private

        private void LoadStatuses()
        {
            // Enum.GetValues returns the values ordered by their underlying numbers, so the names
            // follow that order.
            var statuses = ((RunningStatus[])Enum.GetValues(typeof(RunningStatus))).ToList();
            var statusesText = statuses.Select(x => StatusHelpers.GetStatusFullname(x)).ToList();

            Statuses = new ObservableCollection<string>(statusesText);

        }
        #endregion

        #region Properties

        public string SelectedStatus
        {
            get
            {
                return _selectedStatus;
            }
            set
            {
                SetProperty(ref _selectedStatus, value);
                // Reads back the property just set, so the value returned is the short form of the
                // full name the user picked.
                var shortStatusName = StatusHelpers.GetStatusShortName(SelectedStatus);

                NavigationService.PopPopup(shortStatusName, true);

            }
        }

        public ObservableCollection<string> Statuses
        {
            get
            {
                return _statuses;
            }
            set
            {
                SetProperty(ref _statuses, value);
            }
        }
        #endregion
    }
}
