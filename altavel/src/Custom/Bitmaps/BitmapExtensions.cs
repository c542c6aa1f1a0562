using System;
using SkiaSharp;

namespace altavel.Custom.Bitmaps
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Decodes the image file at the path; null when the file is missing or not an image.
        /// </summary>
        public static SKBitmap LoadBitmapFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            return SKBitmap.Decode(path);
        }

        /// <summary>
        /// Draws the bitmap into dest: stretched to fill it (Fill), at its own size (None), or
        /// scaled keeping its aspect ratio to fit inside it (Uniform) or to cover it
        /// (UniformToFill, clipped to dest). A bitmap smaller than dest is placed by the
        /// alignments.
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest,
                                      BitmapStretch stretch,
                                      BitmapAlignment horizontal = BitmapAlignment.Center,
                                      BitmapAlignment vertical = BitmapAlignment.Center,
                                      SKPaint paint = null)
        {
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                return;

            if (stretch == BitmapStretch.Fill)
            {
                canvas.DrawBitmap(bitmap, dest, paint);
                return;
            }

            float scale = 1;
            if (stretch == BitmapStretch.Uniform)
                scale = Math.Min(dest.Width / bitmap.Width, dest.Height / bitmap.Height);
            else if (stretch == BitmapStretch.UniformToFill)
                scale = Math.Max(dest.Width / bitmap.Width, dest.Height / bitmap.Height);

            float width = scale * bitmap.Width;
            float height = scale * bitmap.Height;
            float x = dest.Left + Offset(dest.Width - width, horizontal);
            float y = dest.Top + Offset(dest.Height - height, vertical);

            canvas.Save();
            canvas.ClipRect(dest);
            canvas.DrawBitmap(bitmap, new SKRect(x, y, x + width, y + height), paint);
            canvas.Restore();
        }

        /// <summary>
        /// A new bitmap holding the part of source inside rect (clipped to the source).
        /// </summary>
        internal static SKBitmap Crop(SKBitmap source, SKRectI rect)
        {
            rect.Intersect(new SKRectI(0, 0, source.Width, source.Height));
            if (rect.IsEmpty)
                return null;

            var cropped = new SKBitmap(rect.Width, rect.Height);
            using (var canvas = new SKCanvas(cropped))
            {
                canvas.DrawBitmap(source, rect, new SKRect(0, 0, rect.Width, rect.Height));
            }
            return cropped;
        }

        private static float Offset(float freeSpace, BitmapAlignment alignment)
        {
            switch (alignment)
            {
                case BitmapAlignment.Start:
                    return 0;
                case BitmapAlignment.End:
                    return freeSpace;
                default:
                    return freeSpace / 2;
            }
        }
    }
}
