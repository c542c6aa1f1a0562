/*
 * Builds the site statistics screen in code as a white scrolling stack of sections. Each section
 * has an underlined header and a grid that overlays its bound content with an empty-state message.
 * Styles, colours and the converter are read from the application resource dictionary, so those
 * keys must exist before this view is built.
 */
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite
{
    public partial class SiteStatisticsView : ContentView
    {
        /// <summary>
        /// Each section grid's two children share cell 0,0, so the empty-state message is drawn
        /// over the bound content whenever its flag shows it.
        /// </summary>
        private void InitializeComponent()
        {
            var scrollView = new ScrollView();
            var contentLayout = new StackLayout { BackgroundColor = Color.White };

            // Warranty information
            contentLayout.Children.Add(CreateSectionHeader(AppResources.WarrantyInformationUppText, new Thickness(18, 18, 18, 0)));

            var warrantyGrid = new Grid();
            var warrantyLayout = new StackLayout { Padding = new Thickness(18, 0, 18, 18) };
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.ExpiredWarrantiesNumber", "Expired warranties: {0}"));
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.ExpiringWarrantiesNumber", "Expiring warranties: {0}"));
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.InstallationsNumber", "Installations: {0}"));
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.MonthsToExpiration", "Months to expiration: {0}"));
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.OnWarrantiesNumber", "On warranties: {0}"));
            warrantyLayout.Children.Add(CreateStatisticLabel("WarrantyStatistics.UnknownWarrantiesNumber", "Unknown warranties: {0}"));
            warrantyGrid.Children.Add(warrantyLayout);
            warrantyGrid.Children.Add(CreateNoStatisticsGrid("NoWarrantyStatisticsVisibility", AppResources.NoWarrantyStatisticsFoundText));
            contentLayout.Children.Add(warrantyGrid);

            // Service agreements
            contentLayout.Children.Add(CreateSectionHeader(AppResources.InstallationsCoveredByServiceAgreementsText, new Thickness(18, 0, 18, 0)));

            var contractGrid = new Grid();
            var contractLayout = new StackLayout { Padding = new Thickness(18, 0, 18, 18) };
            contractLayout.Children.Add(CreateStatisticLabel("ContractStatistics.InstallationsNumber", "Installations number: {0}"));
            contractLayout.Children.Add(CreateStatisticLabel("ContractStatistics.OnContractNumber", "Installations on contract: {0}"));
            contractGrid.Children.Add(contractLayout);
            contractGrid.Children.Add(CreateNoStatisticsGrid("NoContractStatisticsVisibility", AppResources.NoContractsStatisticsFoundText));
            contentLayout.Children.Add(contractGrid);

            // Upcoming recommended services
            contentLayout.Children.Add(CreateSectionHeader(AppResources.UpcomingRecommendedServicesText, new Thickness(18, 0, 18, 0)));

            var nextServicesGrid = new Grid();
            var nextServicesLayout = new StackLayout();
            nextServicesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "NextServicesStatistics.Services");
            var nextServicesLoader = new NextServicesItemTemplate();
            var nextServicesTemplate = new DataTemplate(nextServicesLoader.LoadDataTemplate);
            nextServicesLoader.parentValues = new object[] { nextServicesTemplate, nextServicesLayout, nextServicesGrid, contentLayout, scrollView, this };
            nextServicesLoader.root = this;
            BindableLayout.SetItemTemplate(nextServicesLayout, nextServicesTemplate);
            nextServicesGrid.Children.Add(nextServicesLayout);
            nextServicesGrid.Children.Add(CreateNoStatisticsGrid("NoNextServicesStatisticsVisibility", AppResources.NoUpcomingServicesStatiscticsFoundText));
            contentLayout.Children.Add(nextServicesGrid);

            // Last service events
            contentLayout.Children.Add(CreateSectionHeader(AppResources.LastServiceEventsUppText, new Thickness(18, 18, 18, 0)));

            var lastServicesGrid = new Grid();
            var lastServicesLayout = new StackLayout();
            lastServicesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "LastServicesStatistics.Services");
            var lastServicesLoader = new LastServicesItemTemplate();
            var lastServicesTemplate = new DataTemplate(lastServicesLoader.LoadDataTemplate);
            lastServicesLoader.parentValues = new object[] { lastServicesTemplate, lastServicesLayout, lastServicesGrid, contentLayout, scrollView, this };
            lastServicesLoader.root = this;
            BindableLayout.SetItemTemplate(lastServicesLayout, lastServicesTemplate);
            lastServicesGrid.Children.Add(lastServicesLayout);
            lastServicesGrid.Children.Add(CreateNoStatisticsGrid("NoLastServicesStatisticsVisibility", AppResources.NoLastServicesStatisticsFoundText));
            contentLayout.Children.Add(lastServicesGrid);

            // Lifecycles
            contentLayout.Children.Add(CreateSectionHeader(AppResources.LifecyclesUppText, new Thickness(18, 18, 18, 0)));

            var lifecyclesGrid = new Grid();
            var lifecyclesLayout = new StackLayout();
            lifecyclesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "LifecyclesStatistics.Lifecycles");
            var lifecyclesLoader = new LifecyclesItemTemplate();
            var lifecyclesTemplate = new DataTemplate(lifecyclesLoader.LoadDataTemplate);
            lifecyclesLoader.parentValues = new object[] { lifecyclesTemplate, lifecyclesLayout, lifecyclesGrid, contentLayout, scrollView, this };
            lifecyclesLoader.root = this;
            BindableLayout.SetItemTemplate(lifecyclesLayout, lifecyclesTemplate);
            lifecyclesGrid.Children.Add(lifecyclesLayout);
            lifecyclesGrid.Children.Add(CreateNoStatisticsGrid("NoLifecyclesStatisticsVisibility", AppResources.NoLifecyclesStatisticsFoundText));
            contentLayout.Children.Add(lifecyclesGrid);

            scrollView.Content = contentLayout;
            Content = scrollView;
        }

        private static object GetResource(string key)
        {
            // The casts at the call sites expect a Style, a Color or an IValueConverter under each
            // key.
            return Application.Current.Resources[key];
        }

        private static StackLayout CreateSectionHeader(string text, Thickness padding)
        {
            var header = new StackLayout { Padding = padding };

            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)GetResource("BoldLabel"),
                Text = text,
                TextColor = (Color)GetResource("DRAVEVIOBlack"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            header.Children.Add(label);

            var line = new BoxView
            {
                BackgroundColor = (Color)GetResource("DRAVEVIOBlack"),
                HeightRequest = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            header.Children.Add(line);

            return header;
        }

        private static Label CreateStatisticLabel(string path, string stringFormat)
        {
            var label = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // The path resolves against the inherited binding context, and the converter runs
            // before stringFormat: a value of 3 with "Installations: {0}" shows "Installations:
            // 3".
            label.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter)GetResource("EmptyValueConverter"), stringFormat: stringFormat));
            return label;
        }

        private static Grid CreateNoStatisticsGrid(string visibilityPath, string text)
        {
            var grid = new Grid { Padding = new Thickness(20, 40) };
            // The message is visible only while the boolean at visibilityPath is true.
            grid.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            grid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = text,
                TextColor = Color.Black
            });
            return grid;
        }
    }
}
