using Xamarin.Forms;

namespace altavel.Views.TabbedSite
{
    /// <summary>
    /// Item templates of the hand-written InitializeComponent (SiteStatisticsView.InitializeComponent.cs), in the shape
    /// XamlC generates: the view sets parentValues (the template and its ancestors, nearest first)
    /// and root, and uses LoadDataTemplate as the template's factory.
    /// </summary>
    public partial class SiteStatisticsView
    {
        /// <summary>
        /// One upcoming period of recommended services (NextServicesStatisticsOutput.Service).
        /// </summary>
        private sealed class NextServicesItemTemplate : ServicesItemTemplateBase
        {
        }

        /// <summary>
        /// One past period of service events (LastServicesStatisticsOutput.Service).
        /// </summary>
        private sealed class LastServicesItemTemplate : ServicesItemTemplateBase
        {
        }

        /// <summary>
        /// One lifecycle phase with its number of installations (LifecyclesStatisticsOutput.Lifecycle);
        /// its LoadDataTemplate is in SiteStatisticsView.LifecyclesItemTemplate.cs.
        /// </summary>
        private sealed partial class LifecyclesItemTemplate
        {
            internal object[] parentValues;
            internal SiteStatisticsView root;
        }

        /// <summary>
        /// A period of services (the Next and Last services lists share the item shape): number
        /// of installations, the period and the number of services.
        /// </summary>
        private abstract class ServicesItemTemplateBase : StatisticsItemTemplateBase
        {
            internal object LoadDataTemplate()
            {
                var emptyValueConverter = FindResource("EmptyValueConverter") as IValueConverter;

                var layout = new StackLayout { Padding = new Thickness(18, 6) };
                layout.Children.Add(CreateLabel("InstallationsNumber", "Installations: {0}", emptyValueConverter, true));
                // The period is text such as a month name, so it is shown as it comes.
                layout.Children.Add(CreateLabel("PeriodLabel", "Period: {0}", null, false));
                layout.Children.Add(CreateLabel("ServicesNumber", "Services: {0}", emptyValueConverter, false));
                return layout;
            }
        }

        private abstract class StatisticsItemTemplateBase
        {
            internal object[] parentValues;
            internal SiteStatisticsView root;

            protected static Label CreateLabel(string path, string stringFormat, IValueConverter converter, bool bold)
            {
                var label = new Label
                {
                    FontSize = 16,
                    FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                label.SetBinding(Label.TextProperty, new Binding(path, converter: converter, stringFormat: stringFormat));
                return label;
            }

            /// <summary>
            /// A resource as {StaticResource} finds it: in the nearest ancestor (parentValues) that
            /// defines the key, else in the application's resources; null when none does.
            /// </summary>
            protected object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var ancestor in parentValues)
                    {
                        if (ancestor is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
