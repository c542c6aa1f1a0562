using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace altavel.Custom.Bitmaps
{
    /// <summary>
    /// Shows a picked picture with its crop rectangle outlined. The crop rectangle covers the
    /// whole picture, so CroppedBitmap is a copy of it.
    /// </summary>
    public class ImageCropperCanvasView : SKCanvasView
    {
        private readonly SKBitmap _bitmap;

        public ImageCropperCanvasView(SKBitmap bitmap)
        {
            _bitmap = bitmap;
            PaintSurface += OnPaintSurface;
        }

        /// <summary>
        /// The part of the picture inside the crop rectangle; null without a picture.
        /// </summary>
        public SKBitmap CroppedBitmap
        {
            get
            {
                if (_bitmap == null)
                    return null;

                return BitmapExtensions.Crop(_bitmap, CropRect);
            }
        }

        // In picture pixels.
        private SKRectI CropRect => new SKRectI(0, 0, _bitmap.Width, _bitmap.Height);

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear(SKColors.Black);

            if (_bitmap == null || _bitmap.Width == 0 || _bitmap.Height == 0)
                return;

            canvas.DrawBitmap(_bitmap, info.Rect, BitmapStretch.Uniform);

            // The crop rectangle in canvas coordinates: the picture as drawn above.
            float scale = System.Math.Min((float)info.Width / _bitmap.Width, (float)info.Height / _bitmap.Height);
            float left = (info.Width - scale * _bitmap.Width) / 2;
            float top = (info.Height - scale * _bitmap.Height) / 2;
            var crop = CropRect;
            var outline = new SKRect(left + scale * crop.Left, top + scale * crop.Top,
                                     left + scale * crop.Right, top + scale * crop.Bottom);

            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = 4 })
            {
                canvas.DrawRect(outline, paint);
            }
        }
    }
}
