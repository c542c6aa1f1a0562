using Xamarin.Forms;

namespace altavel.Models
{
    /// <summary>
    /// One tab of a TabbedView: its title, its icons and the view it shows.
    /// </summary>
    public class TabbedMenuModel
    {
        public string Name { get; set; }

        public bool IsActive { get; set; }

        public ImageSource ActiveIconSource { get; set; }

        public ImageSource InActiveIconSource { get; set; }

        public View ViewContent { get; set; }
    }
}
