/*
 * Builds in code the list row for one internal site: a ViewCell whose grid shows the site's name,
 * approval warning, city, address, service ID and distance on the left, with download, delete,
 * favorite and caret actions on the right. Display values bind to the row's own item, while every
 * tap command binds to the BindingContext of the enclosing SitesListPage found in parentValues,
 * and the item itself is passed as the command parameter. Styles, colors and converters come from
 * FindResource, which searches the parent elements' resources before the application's. SvgSource
 * turns embedded resource URIs into image sources.
 */
using System.Linq;
using altavel.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace altavel.Views
{
    public partial class SitesListPage : global::altavel.Views.BasePage
    {
        private sealed partial class InternalSiteItemTemplate
        {
            /// <summary>
            /// Each call creates a new, independent cell tree, so no controls are shared between
            /// rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The page is used as an explicit binding source so that the "BindingContext.X"
                // command paths resolve against the page's view model instead of the row item.
                var currentPage = parentValues.OfType<SitesListPage>().FirstOrDefault();

                // This faded icon is drawn behind the row content as a marker for downloaded
                // sites; its 0.1 opacity keeps the text above it readable.
                var offlineIcon = new TappableSvg
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Opacity = 0.1,
                    Source = SvgSource("resource://altavel.Resources.svg.dravevio_offline_32.svg"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Spanning both columns of rowGrid puts the marker under the details and the
                // actions alike.
                Grid.SetColumnSpan(offlineIcon, 2);
                offlineIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");

                var detailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedSiteItemInternalCommand", source: currentPage));
                // The path "." passes the whole bound row item to the command, not a single
                // property.
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var siteNameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // The style is assigned after the initializer, but the FontAttributes and FontSize
                // set there are local values, and local values win over style setters; the
                // TextColor set below wins as well.
                siteNameLabel.Style = (Style)FindResource("BoldLabel");
                siteNameLabel.SetBinding(Label.TextProperty, "Site.SiteName");
                siteNameLabel.TextColor = (Color)FindResource("DRAVEVIOBlack");

                var siteNameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                siteNameLayout.Children.Add(siteNameLabel);

                var notApprovedLayout = new StackLayout();
                // The warning row's visibility is Site.IsApproved passed through the converter
                // registered under the key InverseBooleanConverter.
                notApprovedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Site.IsApproved", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                notApprovedLayout.Orientation = StackOrientation.Horizontal;
                notApprovedLayout.Children.Add(new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = "ico_warning.png",
                    VerticalOptions = LayoutOptions.Center
                });
                notApprovedLayout.Children.Add(new Label
                {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = "Site not approved",
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.EndAndExpand
                });

                var cityLabel = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
                // City, address and service ID all pass through the resource keyed
                // EmptyValueConverter before display.
                cityLabel.SetBinding(Label.TextProperty, new Binding("Site.City", converter: (IValueConverter)FindResource("EmptyValueConverter")));
                cityLabel.TextColor = Color.Black;

                var addressLabel = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
                addressLabel.SetBinding(Label.TextProperty, new Binding("Site.SiteAddress", converter: (IValueConverter)FindResource("EmptyValueConverter")));
                addressLabel.TextColor = Color.Black;

                var serviceIdLabel = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
                serviceIdLabel.SetBinding(Label.TextProperty, new Binding("Site.ServisID", converter: (IValueConverter)FindResource("EmptyValueConverter")));
                serviceIdLabel.TextColor = Color.Black;

                var distanceLabel = new Label { FontSize = 13 };
                // The distance appears only for approved sites, the same condition the favorites
                // checkbox uses.
                distanceLabel.SetBinding(VisualElement.IsVisibleProperty, "Site.IsApproved");
                // The converter runs first and StringFormat is applied to its result. For example,
                // with comma grouping and dot decimals, 1234.5 becomes "1,234.50 km from you" and
                // 0.5 becomes "0.50 km from you".
                distanceLabel.SetBinding(Label.TextProperty, new Binding("Site.Distance", converter: (IValueConverter)FindResource("EmptyValueConverter"), stringFormat: "{0:#,0.00} km from you"));
                distanceLabel.TextColor = Color.Black;

                var detailsLayout = new StackLayout();
                Grid.SetColumn(detailsLayout, 0);
                // The recognizer sits on the whole details stack, so a tap on any of its labels
                // runs the same command as the caret icon.
                detailsLayout.GestureRecognizers.Add(detailsTap);
                detailsLayout.Children.Add(siteNameLayout);
                detailsLayout.Children.Add(notApprovedLayout);
                detailsLayout.Children.Add(cityLabel);
                detailsLayout.Children.Add(addressLabel);
                detailsLayout.Children.Add(serviceIdLabel);
                detailsLayout.Children.Add(distanceLabel);

                // Two equal star columns split the right-hand cell: column 0 is the
                // download/delete slot and column 1 holds the favorites checkbox.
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

                var downloadIcon = new TappableSvg { Aspect = Aspect.AspectFit, HeightRequest = 32 };
                // Download and delete share column 0. Delete is visible when IsDownloaded is true,
                // and download when IsDownloaded passed through the InverseBooleanConverter
                // resource is true, so the two trade places in that slot.
                Grid.SetColumn(downloadIcon, 0);
                downloadIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownloaded", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                downloadIcon.Source = SvgSource("resource://altavel.Resources.svg.dravevio_download_32.svg");
                downloadIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DownloadInternalSiteCommand", source: currentPage));
                downloadIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");
                actionsGrid.Children.Add(downloadIcon);

                var deleteIcon = new TappableSvg { Aspect = Aspect.AspectFit, HeightRequest = 32 };
                Grid.SetColumn(deleteIcon, 0);
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");
                deleteIcon.Source = SvgSource("resource://altavel.Resources.svg.delete_icon_dravevio.svg");
                deleteIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.DeleteDownloadedInternalSiteCommand", source: currentPage));
                deleteIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");
                actionsGrid.Children.Add(deleteIcon);

                // The right margin of 6 keeps the checkbox from touching the grid's right edge.
                var favoritesCheckbox = new FavoritesCheckbox { Margin = new Thickness(0, 0, 6, 0) };
                Grid.SetColumn(favoritesCheckbox, 1);
                favoritesCheckbox.SetBinding(FavoritesCheckbox.CheckedProperty, "IsFavorite");
                favoritesCheckbox.SetBinding(VisualElement.IsVisibleProperty, "Site.IsApproved");
                // Taps go to the page's favorites command with the row item. Checked only reflects
                // IsFavorite through its binding.
                var favoritesTap = new TapGestureRecognizer();
                favoritesTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddDeleteSiteToFavoritesInternalCommand", source: currentPage));
                favoritesTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                favoritesCheckbox.GestureRecognizers.Add(favoritesTap);
                actionsGrid.Children.Add(favoritesCheckbox);

                // The caret shares rowGrid column 1 with actionsGrid. End alignment on both axes
                // places it in the bottom-right corner, below the action icons.
                var caretIcon = new TappableSvg
                {
                    Margin = new Thickness(0, 3, 0, 0),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 32,
                    HorizontalOptions = LayoutOptions.End,
                    Source = SvgSource("resource://altavel.Resources.svg.dravevio_caret-right_32.svg")
                };
                Grid.SetColumn(caretIcon, 1);
                caretIcon.SetBinding(TappableSvg.TappedCommandProperty, new Binding("BindingContext.SelectedSiteItemInternalCommand", source: currentPage));
                caretIcon.SetBinding(TappableSvg.TappedCommandParameterProperty, ".");
                caretIcon.VerticalOptions = LayoutOptions.End;

                // The star widths 1 and 0.25 give the left column 80% and the right column 20% of
                // the width inside the padding; for 300 units that is 240 and 60.
                var rowGrid = new Grid
                {
                    Padding = new Thickness(12, 10, 8, 16),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                    }
                };
                // Children added later draw above earlier ones, so the offline marker is added
                // first to stay in the background.
                rowGrid.Children.Add(offlineIcon);
                rowGrid.Children.Add(detailsLayout);
                rowGrid.Children.Add(actionsGrid);
                rowGrid.Children.Add(caretIcon);

                // The white stack with margins of 8 at the sides and 6 on top sets each row apart
                // from its neighbors as a separate block.
                var rowLayout = new StackLayout
                {
                    Margin = new Thickness(8, 6, 8, 0),
                    BackgroundColor = Color.White,
                    Spacing = 0
                };
                rowLayout.Children.Add(rowGrid);

                var cell = new ViewCell { View = rowLayout };
                return cell;
            }

            private static ImageSource SvgSource(string source)
            {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match found in a VisualElement's
            /// resources. Entries that are not VisualElements, or that have null Resources, are
            /// skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                object applicationValue = null;
                // If Application.Current or its Resources is null, the call is skipped and
                // applicationValue stays null. A key found nowhere therefore yields null to the
                // casting caller.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
