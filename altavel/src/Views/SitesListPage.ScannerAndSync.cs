/*
 * Drives the sites list page. Each time the page appears, it refreshes the local DataItem table
 * from the API when online, then loads the view model. Toolbar-style handlers open the filter
 * popup, run a location-permission flow into the nearby-categories page, and add a site. Three
 * camera handlers each push a ZXingScannerPage and only then subscribe to OnScanResult; every
 * result stops scanning and moves the follow-up work onto the main thread. The list cell layout is
 * built in code, and its commands bind through the page to the view model that the constructor
 * sets as BindingContext.
 */
using altavel.Controllers;
using altavel.Controls;
using altavel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Extended;
using Acr.UserDialogs;
using altavel.ViewModels;
using altavel.Views.Sites;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using altavel.Services;
using ZXing;
using Rg.Plugins.Popup.Extensions;

namespace altavel.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesListPage : BasePage {

        /// <summary>
        /// Resolved once in the constructor and also used as BindingContext, so the code-built
        /// template commands and OnAppearing act on the same instance.
        /// </summary>
        SiteViewModel viewModel;
        public SitesListPage() {
            InitializeComponent();
            // The cast requires the container to return a SiteViewModel; any other type throws
            // InvalidCastException when the page is built.
            viewModel = (SiteViewModel)GetViewModelFromIoc(typeof(SiteViewModel));
            BindingContext = viewModel;
        }       

        protected override async void OnAppearing() {
            // The loading dialog covers both branches and is hidden below whether or not a
            // connection was found.
            UserDialogs.Instance.ShowLoading(MSG_FILTERING_SITES);

            if (hasInternetConnection()) {
                // Uploading is raised only around the network sync and lowered again inside the
                // same online branch.
                viewModel.Uploading = true;
                ApiConnector ar = new ApiConnector();

                List<DataItem> generalData = await ar.GetDataAsync();

                // A null result leaves the stored rows untouched. Any non-null list, even an empty
                // one, clears the table first, so afterwards it holds exactly the downloaded rows.
                if (generalData != null) {
                    DataController SQLData = new DataController(false);
                    await SQLData.ClearTable<DataItem>();
                    await SQLData.Save(generalData);
                }

                viewModel.Uploading = false;
            }
            viewModel.IsLoading = false;
            UserDialogs.Instance.HideLoading();
            // LoadData runs after the sync so it sees refreshed rows, and it also runs offline so
            // cached data is still shown.
            viewModel.LoadData();
            base.OnAppearing();
        }

        async void OnFilterSites(object sender, EventArgs e) {
            await Navigation.PushPopupAsync(new SitesFilter());
        }

        async void OnMyLocation(object sender, EventArgs e) {

            // The current status is read first so an already granted permission needs no request.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // Only on Android does this page show an alert when permission is denied; on other
            // platforms it requests the permission and opens the nearby-sites list once granted.
            if (Device.RuntimePlatform == Device.Android) {
                // On Android a missing permission is requested. Granted opens the page and Denied
                // shows an alert; any other result returns without showing anything.
                if (status != PermissionStatus.Granted) {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    if (status == PermissionStatus.Granted) {
                        // The modal is pushed on the application's main page navigation, not on
                        // this page's own Navigation.
                        await App.Current.MainPage.Navigation.PushModalAsync(new SiteLocationCagegoriesListPage());
                        return;
                    } else if (status == PermissionStatus.Denied) {
                        await App.Current.MainPage.DisplayAlert(altavel.Resources.AppResources.GrantLocationPermissionAppTitle, altavel.Resources.AppResources.GrantLocationPermissionTitle, altavel.Resources.AppResources.OkButtonText);
                        return;
                    }
                } else
                    await App.Current.MainPage.Navigation.PushModalAsync(new SiteLocationCagegoriesListPage());
            } else if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
              await App.Current.MainPage.Navigation.PushModalAsync(new SiteLocationCagegoriesListPage());

        }

        /// <summary>
        /// Tapped items are cast straight to Site, so the list's items source must hold Site
        /// objects for this handler.
        /// </summary>
        async void OnItemSelected(object sender, ItemTappedEventArgs args) {

            var site = (Site)args.Item;
            IReadOnlyList<Page> navStack = Navigation.NavigationStack;
            int navCount = navStack.Count;

            // The top of the stack is compared by its full type name. When this list is the top
            // page, a tap starts a survey for the chosen site.
            if (navStack[navCount - 1].GetType().ToString() == "altavel.Views.SitesListPage")
            {
                await Navigation.PushAsync(new StartSurveyPage(site));
            }
            else
            {
                // Otherwise it pops and passes the site to OpenNextPageIfPossible on the page
                // found at the captured top index.
                await Navigation.PopAsync();
                (navStack[navCount - 1] as BasePage).OpenNextPageIfPossible(site);
            }

        }

        async void OnEditSite(object sender, EventArgs e)
        {
            // Denied, Disabled and Unknown stop with an alert; every other status, Granted
            // included, goes on to open the scanner.
            var status = await QRPermissions.Camera();
            if (status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Unknown)
            {
                await App.Current.MainPage.DisplayAlert(altavel.Resources.AppResources.GrantCameraPermissionAppTitle, altavel.Resources.AppResources.GrantCameraPermissionMessage, altavel.Resources.AppResources.OkButtonText);
                return;
            }

            // The scanner is pushed before the handler is attached. A result can only arrive once
            // the page is scanning.
            ZXingScannerPage scanPage = new ZXingScannerPage();
            await Navigation.PushAsync(scanPage);

            scanPage.OnScanResult += (result) =>
            {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                scanPage.IsScanning = false;

                // Alerts and navigation are UI work, so the scan result is handled on the main
                // thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The lookup is only attempted when a connection is present; offline the user
                    // gets a message and the scanner is closed.
                    if (hasInternetConnection())
                    {
                        // Check if the scanned Site QR code already exists in the app database
                        SiteController siteController = new SiteController();
                        // The raw scanned text is used as the site's ServisID for the lookup.
                        var siteCheck = await siteController.GetByServisID(result.Text);

                        // In case the scanned QR code Site does not exist in the app database, display a notification 
                        // message and return from the function
                        if (siteCheck == null)
                            await Application.Current.MainPage.DisplayAlert(MSG_QR_CODE_SITE_NOT_FOUND_HEADER, result.Text + MSG_QR_CODE_SITE_NOT_FOUND_TEXT, MSG_QR_CODE_SITE_NOT_FOUND_OK_BUTTON);
                        // In case the scanned QR code Site exists in the app database, launch the corresponding survey page
                        else
                        {
                            // The scanner is popped before the survey is pushed, so going back
                            // from the survey returns to this list rather than to the camera.
                            await Navigation.PopAsync();
                            await Navigation.PushAsync(new StartSurveyPage(siteCheck));
                        }
                            

                    }
                    // In case there is no internet connection, display an info message and return from the function
                    else
                    {

                        // The alert is awaited before the pop, so the scanner closes only after
                        // the user dismisses the message.
                        await App.Current.MainPage.DisplayAlert(MSG_NETWORK_CONNECTION_UNAVAILABLE_HEADER, MSG_SCAN_SITE_QR_CODE_OFFLINE_TEXT, MSG_NETWORK_CONNECTION_UNAVAILABLE_BUTTON);
                        await Navigation.PopAsync();
                        return;

                    }


                });
            };
        }

        /// <summary>
        /// Same permission gate and scanner flow as OnEditSite, but the scanned text is handed to
        /// SiteService.ConfigureExternalSite with false.
        /// </summary>
        async void OnQRScannerClicked(object sender, EventArgs args) {
            var status = await QRPermissions.Camera();
             if (status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Unknown) {
                await App.Current.MainPage.DisplayAlert(altavel.Resources.AppResources.GrantCameraPermissionAppTitle, altavel.Resources.AppResources.GrantCameraPermissionMessage, altavel.Resources.AppResources.OkButtonText);
                return;
            }

            ZXingScannerPage scanPage = new ZXingScannerPage();
            await Navigation.PushAsync(scanPage);

            scanPage.OnScanResult += (result) => {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(async () => {

                    // A new ServiceContainer is created for each scan, and SiteService is resolved
                    // from it.
                    ServiceContainer serviceContainer = new ServiceContainer();
                    SiteService service = serviceContainer.ResolveWithNewContainer<SiteService>();
                    await service.ConfigureExternalSite(result.Text, false);

                    // The scanner is popped only after ConfigureExternalSite completes.
                    await Navigation.PopAsync();

                });
            };
        }

        /// <summary>
        /// Identical to OnQRScannerClicked except that ConfigureExternalSite receives true as its
        /// second argument.
        /// </summary>
        async void OnQRScannerConfigureNewSiteClicked(object sender, EventArgs args) {
            var status = await QRPermissions.Camera();
            if (status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Unknown) {
                await App.Current.MainPage.DisplayAlert(altavel.Resources.AppResources.GrantCameraPermissionAppTitle, altavel.Resources.AppResources.GrantCameraPermissionMessage, altavel.Resources.AppResources.OkButtonText);
                return;
            }

            ZXingScannerPage scanPage = new ZXingScannerPage();
            await Navigation.PushAsync(scanPage);

            scanPage.OnScanResult += (result) => {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(async () => {

                    ServiceContainer serviceContainer = new ServiceContainer();
                    SiteService service = serviceContainer.ResolveWithNewContainer<SiteService>();
                    await service.ConfigureExternalSite(result.Text, true);

                    await Navigation.PopAsync();
                });
            };
        }

        /// <summary>
        /// The modal push is not awaited, so the handler returns before the details page is shown.
        /// </summary>
        void OnBtnSiteAdd(object sender, EventArgs e) {
            Navigation.PushModalAsync(new SiteDetailsPage(new SiteDetailsViewModel()));
        }

        // Item template of the sites list
        DataTemplate CreateSiteItemTemplate() {
            // The factory runs once per cell, so each row gets its own views. The converters are
            // looked up inside it, each time a cell is created.
            return new DataTemplate(() => {
                var inverseBooleanConverter = (IValueConverter)FindStaticResource("InverseBooleanConverter");
                var emptyValueConverter = (IValueConverter)FindStaticResource("EmptyValueConverter");

                // A faint icon at 0.1 opacity spans both columns behind the content and is visible
                // only for items whose IsDownloaded is true.
                var offlineIcon = new TappableSvg {
                    Margin = new Thickness(0, 0, 0, 0),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Opacity = 0.1,
                    Source = SvgSource("resource://altavel.Resources.svg.abb_offline_32.svg"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumnSpan(offlineIcon, 2);
                offlineIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");

                var nameLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindStaticResource("BoldLabel"),
                    TextColor = (Color)FindStaticResource("ABBBlack")
                };
                // Item bindings are relative to the row object: Site.* paths read the wrapped
                // site, while IsDownloaded and IsFavorite sit on the row itself.
                nameLabel.SetBinding(Label.TextProperty, "Site.Name");

                var notApprovedLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Aspect = Aspect.AspectFit,
                            Source = "ico_warning.png",
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label {
                            FontSize = 14,
                            LineBreakMode = LineBreakMode.NoWrap,
                            Text = altavel.Resources.AppResources.SiteNotApprovedText,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.EndAndExpand
                        }
                    }
                };
                // The warning row is visible only when Site.IsApproved is false, through the
                // inverse converter.
                notApprovedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Site.IsApproved", converter: inverseBooleanConverter));

                var addressLabel = new Label {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black
                };
                addressLabel.SetBinding(Label.TextProperty, new Binding("Site.SiteAddress", converter: emptyValueConverter));

                var servisIdLabel = new Label {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black
                };
                servisIdLabel.SetBinding(Label.TextProperty, new Binding("Site.ServisID", converter: emptyValueConverter));

                var distanceLabel = new Label {
                    FontSize = 13,
                    TextColor = Color.Black
                };
                // With comma grouping and a dot decimal, a distance of 1234.5 shows as "1,234.50
                // km from current location." and 0.3 as "0.30 km from current location."
                distanceLabel.SetBinding(Label.TextProperty, new Binding("Site.DistanceFromUser", converter: emptyValueConverter, stringFormat: "{0:#,0.00} km from current location."));

                var detailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Setting source to the page makes BindingContext.X resolve against the page's
                // view model instead of the row. The "." parameter passes the whole row object to
                // the command.
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedSiteItemExternalCommand", source: this));
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var detailsLayout = new StackLayout {
                    Children = { nameLabel, notApprovedLayout, addressLabel, servisIdLabel, distanceLabel }
                };
                // Column 0 of the content grid holds the text details; the tap on this stack opens
                // the same command as the caret icon.
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.GestureRecognizers.Add(detailsTap);

                var downloadIcon = new TappableSvg {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 32,
                    Source = SvgSource("resource://altavel.Resources.svg.abb_download_32.svg")
                };
                // The download and delete icons share column 0 of the actions grid. Their
                // IsDownloaded bindings are inverse, so exactly one of them is visible.
                Grid.SetColumn(downloadIcon, 0);
                downloadIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownloaded", converter: inverseBooleanConverter));
                downloadIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DownloadExternalSiteCommand", source: this));
                downloadIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                var deleteIcon = new TappableSvg {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 32,
                    Source = SvgSource("resource://altavel.Resources.svg.delete_icon_abb.svg")
                };
                Grid.SetColumn(deleteIcon, 0);
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");
                deleteIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DeleteDownloadedExternalSiteCommand", source: this));
                deleteIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                // Tapping the checkbox does not flip a value locally; it sends the row to
                // AddDeleteSiteToFavoritesCommand, and Checked follows IsFavorite.
                var favoritesTap = new TapGestureRecognizer();
                favoritesTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddDeleteSiteToFavoritesCommand", source: this));
                favoritesTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var favoritesCheckbox = new FavoritesCheckbox {
                    Margin = new Thickness(0, 0, 6, 0),
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(favoritesCheckbox, 1);
                favoritesCheckbox.SetBinding(FavoritesCheckbox.CheckedProperty, "IsFavorite");
                // Favorites are hidden for unapproved sites, the same condition under which the
                // warning row appears.
                favoritesCheckbox.SetBinding(VisualElement.IsVisibleProperty, "Site.IsApproved");
                favoritesCheckbox.GestureRecognizers.Add(favoritesTap);

                // The actions grid and the caret share column 1 of the content grid. The actions
                // start at the top and the caret is pinned to the bottom.
                var actionsGrid = new Grid {
                    Margin = new Thickness(0, 0, 6, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    Children = { downloadIcon, deleteIcon, favoritesCheckbox }
                };
                Grid.SetColumn(actionsGrid, 1);

                var openIcon = new TappableSvg {
                    Margin = new Thickness(0, 3, 0, 0),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 32,
                    HorizontalOptions = LayoutOptions.End,
                    Source = SvgSource("resource://altavel.Resources.svg.abb_caret-right_32.svg"),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(openIcon, 1);
                openIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.SelectedSiteItemExternalCommand", source: this));
                openIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                // Star widths 1 and 0.25 split the row 1/1.25 and 0.25/1.25, so the details get
                // 80% of the width and the actions column 20%.
                var contentGrid = new Grid {
                    Padding = new Thickness(12, 10, 8, 16),
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                    },
                    Children = { offlineIcon, detailsLayout, actionsGrid, openIcon }
                };

                // The outer white stack with a margin of 8 on the sides and 6 on top turns each
                // row into a separated card.
                return new ViewCell {
                    View = new StackLayout {
                        Margin = new Thickness(8, 6, 8, 0),
                        BackgroundColor = Color.White,
                        Spacing = 0,
                        Children = { contentGrid }
                    }
                };
            });
        }

        /// <summary>
        /// The page's own dictionary is checked first, then the application's. A key missing from
        /// both makes the application dictionary indexer throw KeyNotFoundException.
        /// </summary>
        object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        static ImageSource SvgSource(string source) {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
        }
    }
}
