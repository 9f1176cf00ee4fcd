/*
 * Hosts a BarChartDrawable so callers can set its percentage and have it redrawn.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;


namespace MideTra
{
    public class BarChartView : GraphicsView
    {
        public BarChartView()
        {
            Drawable = new BarChartDrawable();
        }

        public void UpdateChart(float completedPercentage)
        {
            if (Drawable is BarChartDrawable drawable)
            {
                drawable.CompletedPercentage = completedPercentage;
                // Without this call the new value shows only at the next redraw.
                Invalidate(); 
            }
        }
    }

    
}
