/*
 * Backs a popup that shows a list of locations handed over at initialization and closes itself on
 * command. Init copies a list passed as data into an observable collection bound by the view. The
 * close command pops the popup through the navigation service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using altavel.Data;
using altavel.Models.Api.Site.Output;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;
using Location = altavel.Models.Api.Site.Output.LocationsOutput.Location;

namespace altavel.ViewModels.Sites.Popups
{
    public class LocationsPopupViewModel : BasePageViewModel
    {
        private ObservableCollection<Location> _locations;

        public LocationsPopupViewModel(INavigationService navigationService, ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => { ExecuteClosePopupCommand(); });
        }

        public override void Init(object data = null)
        {
            base.Init(data);

            // Null data, or data that is not a list of locations, leaves Locations unchanged,
            // which is null on a fresh instance.
            if (data == null)
            {
                return;
            }

            if (data is IList<Location>)
            {
                // Assigning a new collection through the property setter lets the view be notified
                // of the replaced list.
                Locations = new ObservableCollection<Location>((IList<Location>)data);
            }
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup();
        }

        #region -- Public properties --

        public ObservableCollection<Location> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        #endregion

        #region -- Commands --

        public Command ClosePopupCommand { get; set; }

        #endregion
    }
}
