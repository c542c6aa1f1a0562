using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace altavel.Custom.Bitmaps
{
    /// <summary>
    /// Transparent layer over the camera preview showing the frame the user aims at the text: a
    /// centred rectangle, FrameSize of the width and height, with the rest dimmed. After a photo
    /// is taken, SetImageToCropp hands it over and CroppedBitmap is the part of the photo inside
    /// the frame.
    /// </summary>
    public class PhotoCropperCanvasView : SKCanvasView
    {
        private const float FrameSize = 0.8f;

        private SKBitmap _bitmap;

        public PhotoCropperCanvasView()
        {
            PaintSurface += OnPaintSurface;
        }

        public void SetImageToCropp(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>
        /// The part of the photo inside the frame; null before a photo was set.
        /// </summary>
        public SKBitmap CroppedBitmap
        {
            get
            {
                if (_bitmap == null)
                    return null;

                var frame = Frame(_bitmap.Width, _bitmap.Height);
                return BitmapExtensions.Crop(_bitmap, SKRectI.Round(frame));
            }
        }

        private static SKRect Frame(float width, float height)
        {
            float left = width * (1 - FrameSize) / 2;
            float top = height * (1 - FrameSize) / 2;
            return new SKRect(left, top, width - left, height - top);
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear(SKColors.Transparent);

            var frame = Frame(info.Width, info.Height);

            using (var dim = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(0, 0, 0, 0x80) })
            using (var border = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = 4 })
            {
                canvas.Save();
                canvas.ClipRect(frame, SKClipOperation.Difference);
                canvas.DrawRect(info.Rect, dim);
                canvas.Restore();
                canvas.DrawRect(frame, border);
            }
        }
    }
}
