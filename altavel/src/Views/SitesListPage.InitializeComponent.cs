/*
 * Builds the sites page in code, with bindings switching between an external list and a paged
 * internal list, plus floating add buttons, all resolved against the page's binding context.
 */
using FFImageLoading.Forms;
using altavel.Controls;
using altavel.Helpers;
using altavel.Resources;
using altavel.ViewModels;
using altavel.Views.Sites;
using FormsGestures;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Extensions;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    public partial class SitesListPage : BasePage
    {
        private SitesListPage currentPage;

        #region Constructor
        #endregion

        #region Layout
        /// <summary>
        /// Each item template receives the list, stack, grid and page before being assigned, and
        /// `ChildContent` is set last.
        /// </summary>
        private void InitializeComponent()
        {
            currentPage = this;

            var mainGrid = new Grid();

            var contentStack = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["DRAVEVIOBackgroundGray"],
                Spacing = 0d
            };

            // Current location header
            var locationGrid = new Grid
            {
                Padding = new Thickness(12d)
            };
            locationGrid.SetBinding(VisualElement.IsVisibleProperty, "UserIsInternal");
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30d) });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var mapIcon = new TappableSvg
            {
                Margin = new Thickness(0d, 8d, 6d, 8d),
                Aspect = Aspect.AspectFit,
                HeightRequest = 35d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://altavel.Resources.svg.dravevio_map_32.svg"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(mapIcon, 0);
            mapIcon.SetBinding(TappableSvg.TappedCommandProperty, "GetLocationCommand");
            locationGrid.Children.Add(mapIcon);

            var locationLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 13d,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(locationLabel, 1);
            locationLabel.SetBinding(Label.TextProperty, new Binding("CurrentLocation", stringFormat: "Current Location: {0:N}"));
            var locationTap = new TapGestureRecognizer();
            locationTap.SetBinding(TapGestureRecognizer.CommandProperty, "GetLocationCommand");
            locationLabel.GestureRecognizers.Add(locationTap);
            locationGrid.Children.Add(locationLabel);

            contentStack.Children.Add(locationGrid);

            // No items message
            var noItemsGrid = new Grid
            {
                Margin = new Thickness(0d, 14d, 0d, 0d),
                HeightRequest = 100d
            };
            noItemsGrid.SetBinding(VisualElement.IsVisibleProperty, "NoItemsVisibility");
            noItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d, GridUnitType.Star) });
            noItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85d, GridUnitType.Star) });
            noItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d, GridUnitType.Star) });

            var noSitesLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.YouDontHaveAnySitesAddedText,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(noSitesLabel, 1);
            noSitesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserIsInternal", converter: (IValueConverter)Application.Current.Resources["InverseBooleanConverter"]));
            noItemsGrid.Children.Add(noSitesLabel);

            var noNearbySitesLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.ThereIsNoSite100kmYouCanManualyChangeText,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(noNearbySitesLabel, 1);
            noNearbySitesLabel.SetBinding(VisualElement.IsVisibleProperty, "UserIsInternal");
            noItemsGrid.Children.Add(noNearbySitesLabel);

            var upArrowIcon = new TappableSvg
            {
                Margin = new Thickness(7d, 0d, 0d, 0d),
                Aspect = Aspect.AspectFill,
                HeightRequest = 50d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://altavel.Resources.svg.dravevio_up-arrow_32.svg"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(upArrowIcon, 0);
            upArrowIcon.SetBinding(VisualElement.IsVisibleProperty, "UserIsInternal");
            upArrowIcon.SetBinding(TappableSvg.TappedCommandProperty, "GetLocationCommand");
            noItemsGrid.Children.Add(upArrowIcon);

            contentStack.Children.Add(noItemsGrid);

            // Sites list for external users
            var sitesList = new ListViewScrollEvents
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            sitesList.SetBinding(ListView.IsPullToRefreshEnabledProperty, "IsOnline");
            sitesList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            sitesList.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserIsInternal", converter: (IValueConverter)Application.Current.Resources["InverseBooleanConverter"]));
            sitesList.SetBinding(ListView.ItemsSourceProperty, "SiteItems");
            sitesList.SetBinding(ListViewScrollEvents.LastScrollDirectionProperty, new Binding("ScrollDirection", BindingMode.TwoWay));
            sitesList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            sitesList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedSiteItem", BindingMode.TwoWay));
            var siteItemLoader = new SiteItemTemplate();
            var siteItemTemplate = new DataTemplate(siteItemLoader.LoadDataTemplate);
            siteItemLoader.parentValues = new object[] { siteItemTemplate, sitesList, contentStack, mainGrid, this };
            siteItemLoader.root = this;
            sitesList.ItemTemplate = siteItemTemplate;
            contentStack.Children.Add(sitesList);

            // Sites list for internal users
            var internalSitesList = new ListViewScrollEvents
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            internalSitesList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshingInternal");
            internalSitesList.SetBinding(VisualElement.IsVisibleProperty, "UserIsInternal");
            internalSitesList.SetBinding(ListView.ItemsSourceProperty, "SiteItemsInternal");
            internalSitesList.SetBinding(ListViewScrollEvents.LastScrollDirectionProperty, new Binding("ScrollDirection", BindingMode.TwoWay));
            internalSitesList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommandInternal");

            var infiniteScroll = new InfiniteScrollBehavior();
            infiniteScroll.SetBinding(InfiniteScrollBehavior.IsLoadingMoreProperty, "IsLoading");
            internalSitesList.Behaviors.Add(infiniteScroll);

            var internalSiteItemLoader = new InternalSiteItemTemplate();
            var internalSiteItemTemplate = new DataTemplate(internalSiteItemLoader.LoadDataTemplate);
            internalSiteItemLoader.parentValues = new object[] { internalSiteItemTemplate, internalSitesList, contentStack, mainGrid, this };
            internalSiteItemLoader.root = this;
            internalSitesList.ItemTemplate = internalSiteItemTemplate;

            var footerGrid = new Grid
            {
                Padding = new Thickness(6d)
            };
            footerGrid.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            var hiddenTrigger = new Trigger(typeof(Grid))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            };
            hiddenTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
            footerGrid.Triggers.Add(hiddenTrigger);

            var loadingStack = new StackLayout
            {
                Padding = new Thickness(8d),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 2d
            };
            loadingStack.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.LoadingText,
                VerticalOptions = LayoutOptions.Center
            });
            loadingStack.Children.Add(new ActivityIndicator
            {
                HeightRequest = 12d,
                IsEnabled = true,
                IsRunning = true
            });
            footerGrid.Children.Add(loadingStack);

            internalSitesList.Footer = footerGrid;
            contentStack.Children.Add(internalSitesList);

            mainGrid.Children.Add(contentStack);

            // Floating buttons
            var registerSiteButton = new FloatingButton();
            registerSiteButton.SetBinding(FloatingButton.HideShowButtonProperty, "FloatingButtonIsVisible");
            registerSiteButton.SetBinding(VisualElement.IsVisibleProperty, "AddSiteInternalVisibility");
            registerSiteButton.SetBinding(FloatingButton.TappedCommandProperty, "RegisterSiteInternalCommand");
            mainGrid.Children.Add(registerSiteButton);

            var addSiteButton = new FloatingButton();
            addSiteButton.SetBinding(FloatingButton.HideShowButtonProperty, "FloatingButtonIsVisible");
            addSiteButton.SetBinding(VisualElement.IsVisibleProperty, "AddSiteExternalVisibility");
            addSiteButton.SetBinding(FloatingButton.TappedCommandProperty, "AddSiteCommand");
            mainGrid.Children.Add(addSiteButton);

            ChildContent = mainGrid;
        }
        #endregion
    }
}
