/*
 * Builds the row template for a statistics list, where each row is a three-column grid of labels
 * showing an item's name, count and quantity, bound to properties of the item behind that row.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Extended;
using altavel.Services;
using Plugin.Media;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using ZXing;
using altavel.Models;
using ZXing.Common;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Autofac;
using SkiaSharp;
using System.Runtime.CompilerServices;

namespace altavel.Views.TabbedSite.Internal
{
    public partial class SiteStatisticsInternalView : ContentView
    {
        /// <summary>
        /// The factory lambda runs once for every cell the list creates, so each row gets its own
        /// grid and labels rather than sharing one set.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var viewCell = new ViewCell();
                var grid = new Grid { HeightRequest = 30 };
                // Star widths are proportional, so the columns split the width 60/20/20; on a
                // 300-unit-wide row that gives 180, 60 and 60.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

                // The label colour is read from the application resources each time a cell is
                // built, and the cast requires that the resource be a Color.
                var quantityLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["DRAVEVIOBlack"]
                };
                // Grid.SetColumn, not the order of Children.Add, decides placement, so quantity
                // lands in the rightmost column even though it is added first.
                Grid.SetColumn(quantityLabel, 2);
                // The path is resolved against the cell's BindingContext, which is the list item
                // for that row.
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                grid.Children.Add(quantityLabel);

                var countLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["DRAVEVIOBlack"]
                };
                Grid.SetColumn(countLabel, 1);
                countLabel.SetBinding(Label.TextProperty, "Count");
                grid.Children.Add(countLabel);

                // Left-aligned with word wrap so long names stay in the wide first column.
                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = (Color)Application.Current.Resources["DRAVEVIOBlack"]
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);
                viewCell.View = grid;
                return viewCell;
            });
        }
    }
}
