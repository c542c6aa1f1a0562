/*
 * Builds an item template: a padded vertical stack of three labels, each bound to one property of
 * the item and passed through EmptyValueConverter before its prefix format is applied.
 */
using Xamarin.Forms;
using ValueConverter = altavel.Resources.EmptyValueConverter;

namespace altavel.Views.TabbedSite {
    public partial class SiteStatisticsView {
        /// <summary>
        /// Expression-bodied, so every read of this property builds a new DataTemplate.
        /// </summary>
        DataTemplate StatisticsItemTemplate => new DataTemplate(() => {
            var layout = new StackLayout {
                Padding = new Thickness(18, 6)
            };

            var installationsLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The converter runs before the format, so a count of 0 becomes blank and the label
            // reads "Installations: " with no number, while 12 reads "Installations: 12".
            installationsLabel.SetBinding(Label.TextProperty,
                new Binding("InstallaltionsNumber", converter: new ValueConverter(), stringFormat: "Installations: {0}"));
            layout.Children.Add(installationsLabel);

            var periodLabel = new Label {
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Period text such as "Q1" does not parse as an integer and is not empty, so the
            // converter passes it through unchanged.
            periodLabel.SetBinding(Label.TextProperty,
                new Binding("PeriodLabel", converter: new ValueConverter(), stringFormat: "Period: {0}"));
            layout.Children.Add(periodLabel);

            var servicesLabel = new Label {
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            servicesLabel.SetBinding(Label.TextProperty,
                new Binding("ServicesNumber", converter: new ValueConverter(), stringFormat: "Services: {0}"));
            layout.Children.Add(servicesLabel);

            return layout;
        });
    }
}
