namespace altavel.Views.TabbedSite.Internal
{
    public partial class SiteStatisticsInternalView
    {
        /// <summary>
        /// The row loader of the three statistics lists that the hand-written InitializeComponent
        /// (SiteStatisticsInternalView.InitializeComponent.cs) builds, in the shape XamlC generates: the view sets root
        /// and parentValues (the template and its ancestors, nearest first).
        /// </summary>
        private sealed partial class StatisticRowTemplate
        {
            internal object[] parentValues;
            internal SiteStatisticsInternalView root;
        }
    }
}
