/*
 * Hosts a CircularChartDrawable so callers can set its percentage and have it redrawn.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MideTra
{
    public class CircularChartView : GraphicsView
    {
        public CircularChartView()
        {
            Drawable = new CircularChartDrawable();
        }

        public void UpdateChart(float completedPercentage)
        {
            if (Drawable is CircularChartDrawable drawable)
            {
                drawable.CompletedPercentage = completedPercentage;
                // Without this call the new value shows only at the next redraw.
                Invalidate(); 
            }
        }
    }
}
