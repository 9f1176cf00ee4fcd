// Stand-in for SkiaSharp.Views.Maui (not served here): SKCanvasView paints on a real CPU SKSurface of the view's size.
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction { Pressed, Moved, Released, Cancelled }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction actionType, SKPoint location) { ActionType = actionType; Location = location; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool Handled { get; set; }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        SKSurface surface;
        SKImageInfo surfaceInfo;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        // The drawing surface's size in pixels, the units of touch locations; this host's screen has a density of 1.
        public SKSize CanvasSize => new((float)Width, (float)Height);

        // Redraws now: a surface of Width x Height (before layout: WidthRequest x HeightRequest) is handed to PaintSurface.
        public void InvalidateSurface()
        {
            int w = (int)(Width > 0 ? Width : WidthRequest), h = (int)(Height > 0 ? Height : HeightRequest);
            if (w <= 0 || h <= 0) return;
            var info = new SKImageInfo(w, h);
            if (surface == null || info != surfaceInfo)
            {
                surface?.Dispose();
                (surface, surfaceInfo) = (SKSurface.Create(info), info);
            }
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        // Host hook: the phone host's finger on the canvas.
        public void SimulateTouch(SKTouchAction action, float x, float y) =>
            Touch?.Invoke(this, new SKTouchEventArgs(action, new SKPoint(x, y)));
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder, bool registerRenderers = true) => builder;
    }
}
