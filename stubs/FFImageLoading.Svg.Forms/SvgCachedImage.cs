// Stand-in for FFImageLoading.Svg.Forms (not served by any registry): the SVG image view, a CachedImage whose source names an .svg.
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}
