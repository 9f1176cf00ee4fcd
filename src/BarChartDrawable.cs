/*
 * Draws a horizontal progress bar: a blue completed part, then a gray remainder, with the
 * percentage written above it. The bar is 40 high, centred vertically, with 20 units left free on
 * each side.
 */
using Microsoft.Maui.Graphics;

namespace MideTra
{
    public class BarChartDrawable : IDrawable
    {
        public float CompletedPercentage { get; set; }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            float barHeight = 40; 
            float barWidth = dirtyRect.Width - 40; 
 
            canvas.FillColor = Colors.White;
            canvas.FillRectangle(dirtyRect);

            // Example: at 25% in a 440-wide view the bar is 400 wide, so 100 is blue and 300 is
            // gray. Values outside 0 to 100 are not clamped.
            float completedWidth = (CompletedPercentage / 100) * barWidth;

            canvas.FillColor = Colors.DodgerBlue;
            canvas.FillRectangle(20, dirtyRect.Center.Y - barHeight / 2, completedWidth, barHeight);

            canvas.FillColor = Colors.LightGray;
            canvas.FillRectangle(20 + completedWidth, dirtyRect.Center.Y - barHeight / 2, barWidth - completedWidth, barHeight);

            canvas.FontColor = Colors.Black;
            canvas.FontSize = 20;
            string percentageText = $"{CompletedPercentage:F0}%";
            canvas.DrawString(percentageText, 20 + barWidth / 2, dirtyRect.Center.Y - barHeight / 2 - 20, HorizontalAlignment.Center);
        }
    }
}
