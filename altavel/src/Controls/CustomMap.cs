using Xamarin.Forms.Maps;

namespace altavel.Controls
{
    /// <summary>
    /// Map that also shows a circle (a centre and a radius in metres), e.g. the search radius
    /// around the user.
    /// </summary>
    public class CustomMap : Map
    {
        public CustomMap(MapSpan region) : base(region)
        {
        }

        public MapCircle Circle { get; set; }
    }
}
