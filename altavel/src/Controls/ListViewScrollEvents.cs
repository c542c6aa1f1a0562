using Xamarin.Forms;

namespace altavel.Controls
{
    /// <summary>
    /// ListView that reports the direction of the last scroll in LastScrollDirection:
    /// "TOWARDS END" when rows further down the list appear, "TOWARDS START" when rows nearer the
    /// top appear. View models hide their floating button on "TOWARDS END".
    /// </summary>
    public class ListViewScrollEvents : ListView
    {
        public const string TowardsEnd = "TOWARDS END";
        public const string TowardsStart = "TOWARDS START";

        public static readonly BindableProperty LastScrollDirectionProperty =
            BindableProperty.Create(nameof(LastScrollDirection), typeof(string), typeof(ListViewScrollEvents), null, BindingMode.TwoWay);

        public string LastScrollDirection
        {
            get { return (string)GetValue(LastScrollDirectionProperty); }
            set { SetValue(LastScrollDirectionProperty, value); }
        }

        // Index of the row that disappeared last; -1 until a row has scrolled out of view.
        private int _lastDisappearingIndex = -1;

        public ListViewScrollEvents() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ListViewScrollEvents(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemAppearing += OnItemAppearing;
            ItemDisappearing += OnItemDisappearing;
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The first rows of a list appear without any row leaving the view: that is not a
            // scroll. After a row has left, a row below it appearing means the list moves towards
            // its end, a row above it towards its start.
            if (_lastDisappearingIndex < 0 || e.ItemIndex < 0)
                return;

            LastScrollDirection = e.ItemIndex > _lastDisappearingIndex ? TowardsEnd : TowardsStart;
        }

        private void OnItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.ItemIndex >= 0)
                _lastDisappearingIndex = e.ItemIndex;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemsSourceProperty.PropertyName)
                _lastDisappearingIndex = -1;
        }
    }
}
