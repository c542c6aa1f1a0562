/*
 * Gives three alignment positions for bitmaps: start, center and end.
 */
namespace altavel.Custom.Bitmaps
{
    public enum BitmapAlignment
    {
        Start,
        Center,
        End
    }
}
