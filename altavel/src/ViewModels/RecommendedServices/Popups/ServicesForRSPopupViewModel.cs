/*
 * Backs a popup that lists service names with a live search; picking a name closes the popup and
 * returns it. Init stores the full list once. Each change to SearchText rebuilds the visible
 * Services collection from that full list: the whole list when the text is empty, otherwise a
 * filtered copy. Setting SelectedService pops the popup at once, passing a SelectRSPopupMessage
 * that the opener reads in ReverseInit.
 */
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace altavel.ViewModels.RecommendedServices.Popups
{
    public class ServicesForRSPopupViewModel : BasePageViewModel
    {
        private ObservableCollection<string> _services;
        private IList<string> _allServices;
        private string _searchText;
        private string _selectedService;


        public ServicesForRSPopupViewModel(INavigationService navigationService, ISettingsService settingsService)
            : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);

            // Only a List<string> is taken in; both the visible list and the full list start from
            // it.
            if (data is List<string> items)
            {
                Services = new ObservableCollection<string>(items);
                _allServices = items;
            }
        }
        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup();
        }
        /// <summary>
        /// Case-insensitive substring match under the current culture that keeps the original
        /// order; for example "oil" matches both "Oil change" and "Boiler check".
        /// </summary>
        private void SearchServices(string searchText)
        {
            var matchingServices = _allServices.Where(c => c.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase) != -1).ToList();
            Services = new ObservableCollection<string>(matchingServices);
        }

        #region -- Public Properties --
        public string SelectedService
        {
            get { return _selectedService; }
            set
            {
                SetProperty(ref _selectedService, value);
                // Every assignment closes the popup and returns the new value, because the pop
                // happens inside the setter.
                NavigationService.PopPopup(new SelectRSPopupMessage { SelectedService = SelectedService } );
            }
        }
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);

                if(string.IsNullOrEmpty(SearchText))
                {
                    Services = new ObservableCollection<string>(_allServices);
                }
                else
                {
                    SearchServices(SearchText);
                }               
            }
        }
        public ObservableCollection<string> Services
        {
            get { return _services; }
            set { SetProperty(ref _services, value); }
        }
        public Command ClosePopupCommand { get; set; }
        #endregion
    }
}
