// Stand-in for SkiaSharp.Views.Forms (not served by any registry): a canvas view that, on InvalidateSurface or a new size, paints into an SKSurface of its CanvasSize through PaintSurface.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The size painted into: the laid-out size, else the requested size; empty (nothing is painted) when neither is known.
        public SKSize CanvasSize
        {
            get
            {
                double width = Width > 0 ? Width : WidthRequest;
                double height = Height > 0 ? Height : HeightRequest;
                return width > 0 && height > 0 ? new SKSize((float)width, (float)height) : SKSize.Empty;
            }
        }

        // Paints now, on the calling thread, into a fresh raster surface.
        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            if (info.Width <= 0 || info.Height <= 0)
                return;

            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        // Like a platform view, the canvas is redrawn when it gets a new size.
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        // The canvas has no content size of its own.
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(40.0, 40.0));
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
