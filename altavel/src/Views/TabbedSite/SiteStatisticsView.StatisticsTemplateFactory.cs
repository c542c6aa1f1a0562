/*
 * Builds in code a data template that shows three bound statistics labels in a padded vertical
 * stack, all sharing one converter. The converter is looked up by key, first in the view's
 * resources and then in the application's, each time the template creates content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite
{
    public partial class SiteStatisticsView : ContentView
    {
        private DataTemplate CreateStatisticsTemplate()
        {
            return new DataTemplate(() =>
            {
                // Runs inside the factory, so each created item repeats the resource lookup.
                var converter = FindEmptyValueConverter();

                var layout = new StackLayout
                {
                    Padding = new Thickness(18, 6)
                };

                var installationsLabel = CreateStatisticsLabel("InstallaltionsNumber", "Installations: {0}", converter);
                installationsLabel.FontAttributes = FontAttributes.Bold;
                layout.Children.Add(installationsLabel);

                layout.Children.Add(CreateStatisticsLabel("PeriodLabel", "Period: {0}", converter));
                layout.Children.Add(CreateStatisticsLabel("ServicesNumber", "Services: {0}", converter));

                return layout;
            });
        }

        private static Label CreateStatisticsLabel(string path, string stringFormat, IValueConverter converter)
        {
            var label = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // With a null converter the raw value is formatted directly, e.g. 5 bound to
            // ServicesNumber shows "Services: 5".
            label.SetBinding(Label.TextProperty, new Binding(path, converter: converter, stringFormat: stringFormat));
            return label;
        }

        private IValueConverter FindEmptyValueConverter()
        {
            // A local entry of another type casts to null, and the application resources are then
            // not checked.
            if (Resources != null && Resources.TryGetValue("EmptyValueConverter", out var localConverter))
                return localConverter as IValueConverter;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue("EmptyValueConverter", out var appConverter))
                return appConverter as IValueConverter;

            return null;
        }
    }

}
