/*
 * Builds, in code, the row template for the issue details page. Each row stacks a bold label bound
 * to the item's Message and a second label bound to its Type inside a padded grid, followed by a
 * separator line. Colors come from a lookup that tries the page's resources first, then the
 * application's, and falls back to the default color.
 */
using System;
using Autofac;
using altavel.Controls;
using altavel.Resources;

using altavel.ViewModels;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssueDetailsPage : BasePage
    {
        private DataTemplate CreateIssueItemTemplate()
        {
            // The factory runs for each realized item, so every row gets its own labels and
            // layouts rather than sharing instances.
            return new DataTemplate(() =>
            {
                var messageLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                    TextColor = GetResourceColor("BlackColor")
                };
                // The path resolves against each row's BindingContext, which is the issue item
                // shown in that row.
                messageLabel.SetBinding(Label.TextProperty, "Message");

                var typeLabel = new Label
                {
                    FontSize = 16,
                    TextColor = GetResourceColor("BlackColor")
                };
                typeLabel.SetBinding(Label.TextProperty, "Type");

                var detailsLayout = new StackLayout
                {
                    Padding = new Thickness(12, 8),
                    VerticalOptions = LayoutOptions.Center
                };
                // Without column definitions the grid has a single column, so column 0 is its only
                // cell.
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.Children.Add(messageLabel);
                detailsLayout.Children.Add(typeLabel);

                var grid = new Grid
                {
                    Padding = new Thickness(8)
                };
                grid.Children.Add(detailsLayout);

                var separator = new Separator
                {
                    BackgroundColor = GetResourceColor("DoubleLightGrayColor")
                };

                var itemLayout = new StackLayout
                {
                    Spacing = 1
                };
                itemLayout.Children.Add(grid);
                // With a spacing of 1, the grid and the separator sit one unit apart.
                itemLayout.Children.Add(separator);
                return itemLayout;
            });
        }

        private Color GetResourceColor(string key)
        {
            // If both dictionaries define the key, the page's resources win. A key whose value is
            // not a Color falls through to the next lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color color)
                return color;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is Color appColor)
                return appColor;
            // This is reached when neither dictionary holds a Color under the key.
            return Color.Default;
        }
    }
}
