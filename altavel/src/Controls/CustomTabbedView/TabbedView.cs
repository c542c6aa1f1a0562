using System.Collections.Generic;
using System.Linq;
using altavel.Models;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace altavel.Controls.CustomTabbedView
{
    /// <summary>
    /// Tabs inside a page: an optional title, a row of tab headers (icon and name) and, below
    /// them, the ViewContent of the active tab. Tapping a header makes its tab the only active
    /// one. The tab marked IsActive in ViewList starts active (the first tab when none is).
    /// </summary>
    public class TabbedView : ContentView
    {
        /// <summary>
        /// A null or empty title hides the title label, so its Auto row takes no height.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TabbedView), null, BindingMode.OneWay, null, OnTitleChanged);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Only assigning a new list rebuilds the tabs. Items added to or removed from the same
        /// list are not picked up.
        /// </summary>
        public static readonly BindableProperty ViewListProperty =
            BindableProperty.Create(nameof(ViewList), typeof(IList<TabbedMenuModel>), typeof(TabbedView), null, BindingMode.OneWay, null, OnViewListChanged);

        public IList<TabbedMenuModel> ViewList
        {
            get { return (IList<TabbedMenuModel>)GetValue(ViewListProperty); }
            set { SetValue(ViewListProperty, value); }
        }

        private static readonly Color ActiveLineColor = Color.FromHex("#3366FF");
        private static readonly Color ActiveBackgroundColor = Color.White;
        private static readonly Color InActiveBackgroundColor = Color.FromHex("#DBDBDB");

        private readonly Label _titleLabel;
        private readonly Grid _headers;
        private readonly ContentView _contentHost;
        private readonly List<TabHeader> _tabHeaders = new List<TabHeader>();

        public TabbedView()
        {
            _titleLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 6),
                LineBreakMode = LineBreakMode.WordWrap,
                IsVisible = false
            };

            _headers = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            _contentHost = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The title and the header rows size to their content, and the active tab's content
            // gets all remaining height.
            var layout = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            Grid.SetRow(_titleLabel, 0);
            Grid.SetRow(_headers, 1);
            Grid.SetRow(_contentHost, 2);
            layout.Children.Add(_titleLabel);
            layout.Children.Add(_headers);
            layout.Children.Add(_contentHost);

            Content = layout;
        }

        private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (TabbedView)bindable;
            view._titleLabel.Text = (string)newValue;
            view._titleLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
        }

        private static void OnViewListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabbedView)bindable).BuildTabs();
        }

        private void BuildTabs()
        {
            // Everything from the previous list is cleared first, so a null or empty ViewList
            // leaves no headers and no content.
            _headers.Children.Clear();
            _headers.ColumnDefinitions.Clear();
            _tabHeaders.Clear();
            _contentHost.Content = null;

            // Null entries are skipped, so column indexes count only the tabs that are shown.
            var tabs = ViewList?.Where(x => x != null).ToList();
            if (tabs == null || tabs.Count == 0)
                return;

            for (int i = 0; i < tabs.Count; i++)
            {
                var header = new TabHeader(tabs[i]);
                // Copied per pass so each tap handler selects its own tab.
                var tabModel = tabs[i];
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectTab(tabModel);
                header.View.GestureRecognizers.Add(tap);

                // Star columns share the width equally: three tabs get a third each.
                _headers.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Grid.SetColumn(header.View, i);
                _headers.Children.Add(header.View);
                _tabHeaders.Add(header);
            }

            // When several tabs are marked IsActive, the first wins and SelectTab clears the flag
            // on the rest.
            SelectTab(tabs.FirstOrDefault(x => x.IsActive) ?? tabs[0]);
        }

        private void SelectTab(TabbedMenuModel tab)
        {
            // Writes IsActive back on every model, so afterwards exactly one of the shown models
            // has it set.
            foreach (var header in _tabHeaders)
            {
                header.Model.IsActive = header.Model == tab;
                header.Update();
            }

            // A tab whose ViewContent is null leaves the content area empty.
            _contentHost.Content = tab.ViewContent;
        }

        /// <summary>
        /// One tab header: a line that is coloured while the tab is active, the tab's icon and its
        /// name.
        /// </summary>
        private class TabHeader
        {
            private readonly BoxView _line;
            private readonly SvgCachedImage _icon;

            public TabHeader(TabbedMenuModel model)
            {
                Model = model;

                _line = new BoxView
                {
                    HeightRequest = 4,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // InputTransparent lets taps on the icon reach the tap handler on the header.
                _icon = new SvgCachedImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Margin = new Thickness(0, 6, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    InputTransparent = true
                };

                var name = new Label
                {
                    Text = model.Name,
                    FontSize = 11,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(2, 0, 2, 4)
                };

                View = new StackLayout
                {
                    Spacing = 0,
                    Children = { _line, _icon, name }
                };

                // Sets the first look from the model's own flag. BuildTabs then corrects it
                // through SelectTab.
                Update();
            }

            public TabbedMenuModel Model { get; }

            public StackLayout View { get; }

            /// <summary>
            /// Line colour, icon and background all follow Model.IsActive, so the flag must be set
            /// before this is called.
            /// </summary>
            public void Update()
            {
                bool active = Model.IsActive;
                _line.Color = active ? ActiveLineColor : Color.Transparent;
                _icon.Source = active ? Model.ActiveIconSource : Model.InActiveIconSource;
                View.BackgroundColor = active ? ActiveBackgroundColor : InActiveBackgroundColor;
            }
        }
    }
}
