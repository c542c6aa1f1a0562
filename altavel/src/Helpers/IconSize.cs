namespace altavel.Helpers
{
    /// <summary>
    /// Display size of an icon. Heigh (sic) is the name TappableImage and TappableSvg read.
    /// </summary>
    public class IconSize
    {
        public IconSize(double width, double heigh)
        {
            Width = width;
            Heigh = heigh;
        }

        public double Width { get; set; }

        public double Heigh { get; set; }
    }
}
