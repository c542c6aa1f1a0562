/*
 * Builds each row of a statistics list as a ViewCell holding a 30-unit-high three-column grid,
 * with labels bound to Name, Count and Quantity. LoadDataTemplate calls CreateLabel for each
 * column, and CreateLabel calls FindColorResource for the text color. That color is looked up
 * first among the elements in parentValues and then in the application resources, so a missing key
 * makes row creation throw.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace altavel.Views.TabbedSite.Internal
{
    public partial class SiteStatisticsInternalView : ContentView
    {
        private sealed partial class StatisticRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // The star widths .6/.2/.2 give the name column three times the width of each
                // number column; on a 300-unit row that is 180, 60 and 60.
                var grid = new Grid
                {
                    HeightRequest = 30.0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) }
                    }
                };

                grid.Children.Add(CreateLabel(grid, 2, "Quantity", LayoutOptions.Center, TextAlignment.Center));
                grid.Children.Add(CreateLabel(grid, 1, "Count", LayoutOptions.Center, TextAlignment.Center));

                var nameLabel = CreateLabel(grid, 0, "Name", LayoutOptions.Start, TextAlignment.Start);
                // Only the name label is set to wrap; the two number labels keep the default line
                // break mode.
                nameLabel.LineBreakMode = LineBreakMode.WordWrap;
                grid.Children.Add(nameLabel);

                return new ViewCell { View = grid };
            }

            private Label CreateLabel(Grid grid, int column, string bindingPath, LayoutOptions horizontalOptions, TextAlignment textAlignment)
            {
                var label = new Label
                {
                    FontSize = 14.0,
                    HorizontalOptions = horizontalOptions,
                    HorizontalTextAlignment = textAlignment,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(label, column);
                // The binding path resolves against each row's BindingContext, so the bound item
                // must expose properties with these names.
                label.SetBinding(Label.TextProperty, bindingPath);
                label.TextColor = FindColorResource("DRAVEVIOBlack");
                return label;
            }

            private Color FindColorResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The first element in parentValues order that holds the key wins; the
                        // value is cast directly, so a resource that is not a Color throws
                        // InvalidCastException.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return (Color)value;
                    }
                }

                // The application resources are used when parentValues is null or none of its
                // elements supplies the key.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return (Color)applicationValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
