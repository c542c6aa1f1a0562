/*
 * Scrolls the list back to its first item, without animation, whenever its ItemsSource is
 * replaced.
 */
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteLocationsInternalView : ContentView
    {
        public SiteLocationsInternalView()
        {
            InitializeComponent();
        }

        private void ListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var lv = sender as ListView;
            if (e.PropertyName == "ItemsSource")
            {
                // A null source stays null and is skipped below; a source that isn't an IList
                // would throw here.
                var list = (IList) lv.ItemsSource;
                if (list != null && list.Count > 0)
                {
                    // Empty lists are skipped, since they have no item to scroll to.
                    lv.ScrollTo(list[0], ScrollToPosition.Start, false);
                }
            }
        }
    }
}
