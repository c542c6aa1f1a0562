using Xamarin.Forms;

namespace altavel.Controls.Renderers
{
    /// <summary>
    /// Frame whose platform renderer draws a material shadow of the given Elevation.
    /// </summary>
    public class MaterialFrame : Frame
    {
        public static readonly BindableProperty ElevationProperty =
            BindableProperty.Create(nameof(Elevation), typeof(float), typeof(MaterialFrame), 4.0f);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }
    }
}
