using System.IO;

namespace altavel.Helpers
{
    /// <summary>
    /// Picks an icon's display size from its file name: icons are named with their size, as in
    /// "dravevio_menu_32.svg" or "abb_check-mark-circle-2_32_empty.svg" (32 x 32). A name without
    /// a size gets the default 25 x 25.
    /// </summary>
    public static class IconSizeRecognizer
    {
        public const double DefaultSize = 25;

        public static IconSize GetSizeForImage(string imagePath)
        {
            var name = Path.GetFileNameWithoutExtension(imagePath ?? string.Empty);

            // The size is the last part of the name, separated by '_', that is a whole number;
            // parts such as "white" or "empty" may follow it.
            var parts = name.Split('_');
            for (int i = parts.Length - 1; i > 0; i--)
            {
                if (int.TryParse(parts[i], out int size) && size > 0)
                    return new IconSize(size, size);
            }

            return new IconSize(DefaultSize, DefaultSize);
        }
    }
}
