/*
 * Lists the bitmap stretch modes, where AspectFit and AspectFill share the values of Uniform and
 * UniformToFill.
 */
namespace altavel.Custom.Bitmaps
{
    public enum BitmapStretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,

        AspectFit = Uniform,
        AspectFill = UniformToFill
    }
}
