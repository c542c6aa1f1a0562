/*
 * Builds in code the ViewCell for each row of the sites list. The internal row keeps only its
 * fields here, while the external row's whole layout is built below. Every command binding uses
 * root as its source and starts at BindingContext, so taps reach the page's view model. The row's
 * own bindings read the list item. Each LoadDataTemplate call makes a new set of controls and
 * fetches the two converters once for that cell.
 */
using altavel.Controls;
using Xamarin.Forms;

namespace altavel.Views
{
    /// <summary>
    /// Row templates of the hand-written InitializeComponent (SitesListPage.InitializeComponent.cs), in the shape XamlC
    /// generates: the page sets parentValues (the template and its ancestors, nearest first) and
    /// root, and uses LoadDataTemplate as the template's factory.
    /// </summary>
    public partial class SitesListPage
    {
        /// <summary>
        /// The internal user's row (SitesListViewModel.SiteListItemInternal); its LoadDataTemplate
        /// is in SitesListPage.InternalSiteItemTemplate.cs.
        /// </summary>
        private sealed partial class InternalSiteItemTemplate
        {
            internal object[] parentValues;
            internal SitesListPage root;
        }

        /// <summary>
        /// The external user's row (SitesListViewModel.SiteListItem): the same layout as the
        /// internal row, bound to SiteModel and to the external commands.
        /// </summary>
        private sealed class SiteItemTemplate
        {
            /// <summary>
            /// FindResource walks this without a null check, so it must be set before
            /// LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Source of every command binding below: those paths start at BindingContext, so
            /// commands come from the page's view model rather than from the row's item.
            /// </summary>
            internal SitesListPage root;

            internal object LoadDataTemplate()
            {
                // FindResource gives null for a key found nowhere, and the "as"-free cast of null
                // still succeeds, so a missing converter leaves those values unconverted instead
                // of failing.
                var inverseBooleanConverter = (IValueConverter)FindResource("InverseBooleanConverter");
                var emptyValueConverter = (IValueConverter)FindResource("EmptyValueConverter");

                // Faint mark (Opacity 0.1) spanning both columns, shown only once the site is
                // downloaded; it is added to rowGrid first, so the later children are drawn over
                // it.
                var offlineIcon = new TappableSvg
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Opacity = 0.1,
                    Source = SvgSource("resource://altavel.Resources.svg.dravevio_offline_32.svg"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumnSpan(offlineIcon, 2);
                offlineIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");

                // A missing DRAVEVIOBlack key gives null, and unboxing null to Color throws, so
                // that key must be defined in an ancestor or the application.
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindResource("BoldLabel"),
                    TextColor = (Color)FindResource("DRAVEVIOBlack")
                };
                nameLabel.SetBinding(Label.TextProperty, "Site.Name");

                var notApprovedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Shown while Site.IsApproved is false through the inverse converter; the
                // favourites checkbox binds the same flag without it, so the warning and the
                // checkbox take turns.
                notApprovedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Site.IsApproved", converter: inverseBooleanConverter));
                notApprovedLayout.Children.Add(new Image { Aspect = Aspect.AspectFit, Source = "ico_warning.png", VerticalOptions = LayoutOptions.Center });
                notApprovedLayout.Children.Add(new Label
                {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = altavel.Resources.AppResources.SiteNotApprovedText,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.EndAndExpand
                });

                // A tap anywhere on the details column sends the row's own item (path ".") to the
                // page's selection command, the same command and parameter as the caret icon.
                var detailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedSiteItemExternalCommand", source: root));
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var detailsLayout = new StackLayout();
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.GestureRecognizers.Add(detailsTap);
                detailsLayout.Children.Add(nameLabel);
                detailsLayout.Children.Add(notApprovedLayout);
                // Only the distance line gets a format: if the converted value is still a number,
                // 12345.678 shows as "12,345.68 km from you" (group separator, two decimals,
                // current culture).
                detailsLayout.Children.Add(DetailLabel("Site.City", emptyValueConverter, null));
                detailsLayout.Children.Add(DetailLabel("Site.SiteAddress", emptyValueConverter, null));
                detailsLayout.Children.Add(DetailLabel("Site.ServisID", emptyValueConverter, null));
                detailsLayout.Children.Add(DetailLabel("Site.DistanceFromUser", emptyValueConverter, "{0:#,0.00} km from you"));

                // Download and delete icons share column 0 of actionsGrid and bind opposite values
                // of IsDownloaded, so one takes the place of the other.
                var downloadIcon = new TappableSvg { Aspect = Aspect.AspectFit, HeightRequest = 32, Source = SvgSource("resource://altavel.Resources.svg.dravevio_download_32.svg") };
                Grid.SetColumn(downloadIcon, 0);
                downloadIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownloaded", converter: inverseBooleanConverter));
                downloadIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DownloadExternalSiteCommand", source: root));
                downloadIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                var deleteIcon = new TappableSvg { Aspect = Aspect.AspectFit, HeightRequest = 32, Source = SvgSource("resource://altavel.Resources.svg.delete_icon_dravevio.svg") };
                Grid.SetColumn(deleteIcon, 0);
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");
                deleteIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DeleteDownloadedExternalSiteCommand", source: root));
                deleteIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                // Checked follows IsFavorite, while toggling goes through the tap recognizer to
                // AddDeleteSiteToFavoritesCommand with the row item; it is hidden for sites not
                // approved.
                var favoritesCheckbox = new FavoritesCheckbox { Margin = new Thickness(0, 0, 6, 0) };
                Grid.SetColumn(favoritesCheckbox, 1);
                favoritesCheckbox.SetBinding(FavoritesCheckbox.CheckedProperty, "IsFavorite");
                favoritesCheckbox.SetBinding(VisualElement.IsVisibleProperty, "Site.IsApproved");
                var favoritesTap = new TapGestureRecognizer();
                favoritesTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddDeleteSiteToFavoritesCommand", source: root));
                favoritesTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                favoritesCheckbox.GestureRecognizers.Add(favoritesTap);

                // Sits in column 1 of rowGrid with two equal columns of its own, icon and
                // favourites, kept to the top of the row.
                var actionsGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };
                Grid.SetColumn(actionsGrid, 1);
                actionsGrid.Children.Add(downloadIcon);
                actionsGrid.Children.Add(deleteIcon);
                actionsGrid.Children.Add(favoritesCheckbox);

                // Shares column 1 with actionsGrid but sits at the bottom end; tapping it opens
                // the site just as tapping the details does.
                var caretIcon = new TappableSvg
                {
                    Margin = new Thickness(0, 3, 0, 0),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 32,
                    HorizontalOptions = LayoutOptions.End,
                    Source = SvgSource("resource://altavel.Resources.svg.dravevio_caret-right_32.svg"),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(caretIcon, 1);
                caretIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.SelectedSiteItemExternalCommand", source: root));
                caretIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");

                // Star widths 1 and 0.25 split the width left after padding 4:1, e.g. 300 units
                // give 240 to details and 60 to actions.
                var rowGrid = new Grid
                {
                    Padding = new Thickness(12, 10, 8, 16),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                    }
                };
                rowGrid.Children.Add(offlineIcon);
                rowGrid.Children.Add(detailsLayout);
                rowGrid.Children.Add(actionsGrid);
                rowGrid.Children.Add(caretIcon);

                // The side and top margins leave gaps between the white rows.
                var rowLayout = new StackLayout { Margin = new Thickness(8, 6, 8, 0), BackgroundColor = Color.White, Spacing = 0 };
                rowLayout.Children.Add(rowGrid);
                return new ViewCell { View = rowLayout };
            }

            /// <summary>
            /// A null stringFormat shows the converted value as it comes.
            /// </summary>
            private static Label DetailLabel(string path, IValueConverter converter, string stringFormat)
            {
                var label = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Black };
                label.SetBinding(Label.TextProperty, new Binding(path, converter: converter, stringFormat: stringFormat));
                return label;
            }

            /// <summary>
            /// Parses the path with FFImageLoading's string converter, a new converter for each
            /// call.
            /// </summary>
            private static ImageSource SvgSource(string source)
            {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
            }

            /// <summary>
            /// A resource as {StaticResource} finds it: in the nearest ancestor (parentValues) that
            /// defines the key, else in the application's resources; null when none does.
            /// </summary>
            private object FindResource(string key)
            {
                // The first ancestor holding the key wins, so a page resource shadows an
                // application resource of the same key.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                object applicationValue = null;
                // The ?. chain skips the call when there is no application or dictionary, and
                // TryGetValue leaves the value null on a miss, so both cases return null.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
