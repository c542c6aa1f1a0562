/*
 * Builds this view's layout in code instead of XAML: a white grid with three rows, each holding a
 * collapsible statistics section. A section is a tappable header (bold title, a rotated caret and
 * a thick underline) stacked over a list view whose items are bound to a path on the view's
 * binding context. Every list gets its own StatisticRowTemplate, which gets a reference to this
 * view and the template, list, section and grid it belongs to. Colors and styles are read from the
 * application's resource dictionary by key.
 */
using System;
using FFImageLoading.Svg.Forms;
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite.Internal
{
    public partial class SiteStatisticsInternalView : ContentView
    {
        /// <summary>
        /// Row definitions, arrows and lists are kept in fields so that other members of this
        /// partial class can reach them after the layout is built.
        /// </summary>
        private RowDefinition FirstRow;
        private RowDefinition SecondRow;
        private RowDefinition ThirdRow;
        private SvgCachedImage categoriesArrow;
        private SvgCachedImage pgsArrow;
        private SvgCachedImage productsArrow;
        private ListView FirstCV;
        private ListView SecondCV;
        private ListView ThirdCV;

        /// <summary>
        /// Each list's ItemTemplate is assigned before parentValues is built, because parentValues
        /// reads it back; the reverse order would store null as its first element. The first two
        /// rows size to their content and the third takes the remaining height.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            FirstRow = new RowDefinition { Height = GridLength.Auto };
            SecondRow = new RowDefinition { Height = GridLength.Auto };
            ThirdRow = new RowDefinition { Height = GridLength.Star };
            grid.RowDefinitions.Add(FirstRow);
            grid.RowDefinitions.Add(SecondRow);
            grid.RowDefinitions.Add(ThirdRow);

            categoriesArrow = CreateArrow("categoriesArrow");
            FirstCV = CreateListView("FirstCV", "InternalStatistics.Categories", false);
            var firstSection = CreateSection(0, "0", AppResources.CategoriesUppText, categoriesArrow, FirstCV);
            var categoriesTemplate = new StatisticRowTemplate { root = this };
            FirstCV.ItemTemplate = new DataTemplate(categoriesTemplate.LoadDataTemplate);
            categoriesTemplate.parentValues = new object[] { FirstCV.ItemTemplate, FirstCV, firstSection, grid, this };
            grid.Children.Add(firstSection);

            pgsArrow = CreateArrow("pgsArrow");
            SecondCV = CreateListView("SecondCV", "InternalStatistics.Pgs", false);
            var secondSection = CreateSection(1, "1", AppResources.ProductGroupsUppText, pgsArrow, SecondCV);
            var productGroupsTemplate = new StatisticRowTemplate { root = this };
            SecondCV.ItemTemplate = new DataTemplate(productGroupsTemplate.LoadDataTemplate);
            productGroupsTemplate.parentValues = new object[] { SecondCV.ItemTemplate, SecondCV, secondSection, grid, this };
            grid.Children.Add(secondSection);

            productsArrow = CreateArrow("productsArrow");
            ThirdCV = CreateListView("ThirdCV", "InternalStatistics.Products", true);
            var thirdSection = CreateSection(2, "2", AppResources.ProductsUppText, productsArrow, ThirdCV);
            var productsTemplate = new StatisticRowTemplate { root = this };
            ThirdCV.ItemTemplate = new DataTemplate(productsTemplate.LoadDataTemplate);
            productsTemplate.parentValues = new object[] { ThirdCV.ItemTemplate, ThirdCV, thirdSection, grid, this };
            grid.Children.Add(thirdSection);

            Content = grid;
        }

        /// <summary>
        /// Places the section in the given grid row and gives its header a ClassId equal to the row
        /// number as text.
        /// </summary>
        private StackLayout CreateSection(int row, string classId, string title, SvgCachedImage arrow, ListView listView)
        {
            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = GetResource<Style>("BoldLabel"),
                Text = title,
                TextColor = GetResource<Color>("DRAVEVIOBlack"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var titleRow = new StackLayout
            {
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { titleLabel, arrow }
            };

            var underline = new BoxView
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = GetResource<Color>("DRAVEVIOBlack"),
                HeightRequest = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var header = new StackLayout
            {
                Padding = new Thickness(0, 6, 0, 0),
                ClassId = classId,
                Spacing = 0,
                Children = { titleRow, underline }
            };
            // Each section's header gets its own recognizer, but all of them call the same
            // Arrow_Tapped handler.
            var tap = new TapGestureRecognizer();
            tap.Tapped += Arrow_Tapped;
            header.GestureRecognizers.Add(tap);

            var section = new StackLayout
            {
                Spacing = 0,
                Children = { header, listView }
            };
            Grid.SetRow(section, row);
            return section;
        }

        private static SvgCachedImage CreateArrow(string name)
        {
            // The caret SVG is embedded in the assembly, and the 90 degree rotation turns the
            // right-pointing caret clockwise so that it points down.
            return new SvgCachedImage
            {
                StyleId = name,
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Rotation = 90,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://altavel.Resources.svg.dravevio_caret-right_32.svg"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
        }

        private static ListView CreateListView(string name, string itemsPath, bool isVisible)
        {
            // RecycleElement reuses cell instances as rows scroll. In InitializeComponent, only
            // the third list starts visible.
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = name,
                Margin = new Thickness(10),
                IsVisible = isVisible,
                SeparatorVisibility = SeparatorVisibility.None,
                Header = CreateListHeader()
            };
            // The path is resolved against the BindingContext that this view inherits, so the
            // lists stay empty until a matching context is set.
            listView.SetBinding(ListView.ItemsSourceProperty, itemsPath);
            return listView;
        }

        private static Grid CreateListHeader()
        {
            var header = new Grid { HeightRequest = 30 };
            // The star weights split the width 60/20/20; for example, 300 units of width give
            // columns of 180, 60 and 60.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

            // The order in which the cells are added does not affect where they appear, because
            // each cell's column is set inside CreateHeaderCell.
            header.Children.Add(CreateHeaderCell(AppResources.QuantityUppText, LayoutOptions.Center, 2));
            header.Children.Add(CreateHeaderCell(AppResources.CountUppText, LayoutOptions.Center, 1));
            header.Children.Add(CreateHeaderCell(AppResources.NameUppText, LayoutOptions.Start, 0));
            return header;
        }

        private static Grid CreateHeaderCell(string text, LayoutOptions horizontalOptions, int column)
        {
            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HorizontalOptions = horizontalOptions,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("BoldLabel"),
                Text = text,
                TextColor = GetResource<Color>("DRAVEVIOBlack"),
                VerticalOptions = LayoutOptions.Center
            };

            var cell = new Grid();
            cell.Children.Add(label);
            Grid.SetColumn(cell, column);
            return cell;
        }

        private static T GetResource<T>(string key)
        {
            // The cast requires the stored value to be of type T; a Color lookup on a key that
            // holds some other type throws InvalidCastException.
            return (T)Application.Current.Resources[key];
        }

    }
}
