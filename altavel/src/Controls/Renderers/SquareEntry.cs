using Xamarin.Forms;

namespace altavel.Controls.Renderers
{
    /// <summary>
    /// Entry drawn with square corners by its platform renderer, which indents the text by
    /// LeftTextPadding.
    /// </summary>
    public class SquareEntry : Entry
    {
        public static readonly BindableProperty LeftTextPaddingProperty =
            BindableProperty.Create(nameof(LeftTextPadding), typeof(int), typeof(SquareEntry), 0);

        public int LeftTextPadding
        {
            get { return (int)GetValue(LeftTextPaddingProperty); }
            set { SetValue(LeftTextPaddingProperty, value); }
        }
    }
}
