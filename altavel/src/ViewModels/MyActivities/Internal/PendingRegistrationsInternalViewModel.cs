/*
 * Shows the status of site registrations that the user submitted and that were saved locally. Init
 * loads the saved list for the current user from settings. It then starts GetStatuses without
 * awaiting it. GetStatuses asks the site service for the statuses of those registration ids, maps
 * them to full status names, and pairs each one with the saved site name. Choosing an item opens
 * the site details page when the item has a site id.
 */
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Helpers;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Sites.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace altavel.ViewModels.MyActivities.Internal
{
    public class PendingRegistrationsInternalViewModel : BasePageViewModel
    {
        private readonly ISiteService _siteService;
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogs;

        private SiteStatusListItem _siteStatusSelected;
        private ObservableCollection<SiteStatusListItem> _statuses;
        private bool _noRegistrationsVisibility;

        /// <summary>
        /// Saved registrations for the current user. GetStatuses also uses them to look up site
        /// names by registration id.
        /// </summary>
        private List<RegisterSiteInternalViewModel.PendingSiteRegistration> _pendingSiteRegistrations;

        public PendingRegistrationsInternalViewModel(
            INavigationService navigationService, 
            ISettingsService settingsService, 
            ISiteService siteService, 
            IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _siteService = siteService;
            _settingsService = settingsService;
            _userDialogs = userDialogs;

            ScreenNameAnalytics = "Pending registrations";
            AppBarText = AppResources.PendingRegistrationsText;

            NoRegistrationsVisibility = false;
        }

        public override void Init(object data)
        {
            base.Init(data);

            // Settings are keyed by both the preference name and UserEmail, so each user sees only
            // their own saved registrations.
            _pendingSiteRegistrations = _settingsService.GetData<List<RegisterSiteInternalViewModel.PendingSiteRegistration>>(PrefNames.PendingRegistrations, UserEmail);
            if (_pendingSiteRegistrations == null)
            {
                NoRegistrationsVisibility = true;
                return;
            }

            // The task is discarded on purpose, so Init returns at once. Statuses and
            // NoRegistrationsVisibility are filled in later through bindings.
            _ = GetStatuses(_pendingSiteRegistrations.Select(x => x.RegId).ToList());
        }

        private async Task GetStatuses(List<string> regs)
        {
            // Every saved RegId must be integer text, because int.Parse runs on each one before
            // the request is sent.
            var convertAll = regs.ConvertAll(int.Parse);

            SiteStatusesInternalOutput statuses = new SiteStatusesInternalOutput();

            // The loading dialog is disposed when the using block ends. This happens on every
            // return path, including each early exit below.
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                statuses = await _siteService.GetStatusesInternal(UserEmail, convertAll.ToArray());
                // A null response means the request failed. The toast tells the user to check the
                // connection when offline, and otherwise reports that the service is unavailable.
                if (statuses == null)
                {
                    if (!IsOnline)
                    {
                        ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }

                    ShowToast(AppResources.ServiceUnavailableText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                // Only code "2" is treated as success. Any other code shows the server's own
                // description.
                if (statuses.Code != "2")
                {
                    ShowToast(statuses.Description, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                if (statuses.Items == null || statuses.Items.Count == 0)
                {
                    NoRegistrationsVisibility = true;
                    return;
                }

                foreach (var status in statuses.Items)
                {
                    // Replaces each short status with its full display name before the list items
                    // are built.
                    status.Status = StatusHelpers.GetSiteStatusFullname(status.Status);
                }

                // The service returns ids as numbers. Each one is turned back into a string to
                // find the saved registration with the same RegId, which supplies the site name.
                // For example, ID 42 is matched with RegId "42".
                Statuses = new ObservableCollection<SiteStatusListItem>(statuses.Items.Select(x =>
                        new SiteStatusListItem(_pendingSiteRegistrations.FirstOrDefault(y => y.RegId == x.ID.ToString()).SiteName,
                        x.ID.ToString(),
                        x.StatusDate,
                        x.SiteId,
                        x.Status))
                );

                NoRegistrationsVisibility = Statuses.Count == 0;
            }
        }

        /// <summary>
        /// Display row for one registration. RegId and SiteId stay strings so they can be compared
        /// and passed to navigation as they are.
        /// </summary>
        public class SiteStatusListItem
        {
            public string SiteName { get; set; }
            public string RegId { get; set; }
            public string Date { get; set; }
            public string SiteId { get; set; }
            public string Status { get; set; }

            public SiteStatusListItem(string siteName, string regId, string date, string siteId, string status)
            {
                SiteName = siteName;
                RegId = regId;
                Date = date;
                SiteId = siteId;
                Status = status;
            }
        }

        #region - Bindings -

        public SiteStatusListItem SiteStatusSelected
        {
            get => _siteStatusSelected;
            set
            {
                SetProperty(ref _siteStatusSelected, value);
                if (value == null)
                    return;

                // Registrations without a site id stay selectable but open nothing.
                if (!string.IsNullOrEmpty(SiteStatusSelected.SiteId))
                {
                    NavigationService.NavigateTo<SiteDetailsViewModel>(_siteStatusSelected.SiteId, true);
                }

                // Clearing the selection lets the same row be tapped again. The nested set
                // receives null and returns early.
                SiteStatusSelected = null;
            }
        }

        public ObservableCollection<SiteStatusListItem> Statuses
        {
            get => _statuses;
            set => SetProperty(ref _statuses, value);
        }

        public bool NoRegistrationsVisibility
        {
            get => _noRegistrationsVisibility;
            set => SetProperty(ref _noRegistrationsVisibility, value);
        }

        #endregion
    }
}
