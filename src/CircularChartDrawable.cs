using Microsoft.Maui.Graphics;
using System;

namespace MideTra
{
    /// <summary>
    /// Draws a pie showing the completed share, with the centre set a third of the way in from the
    /// left.
    /// </summary>
    public class CircularChartDrawable : IDrawable
    {
        public float CompletedPercentage { get; set; }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var center = new PointF(dirtyRect.Left + dirtyRect.Width / 3, dirtyRect.Center.Y);
            // In a 300x200 area the radius is 200/2 - 20 = 80.
            float radius = Math.Min(dirtyRect.Width, dirtyRect.Height) / 2 - 20;

            canvas.FillColor = Colors.White;
            canvas.FillRectangle(dirtyRect);

            // 25% becomes a 90-degree blue slice.
            float completedAngle = (CompletedPercentage / 100) * 360;

            canvas.FillColor = Colors.LightGray;
            canvas.FillArc(center.X - radius, center.Y - radius, radius * 2, radius * 2, 90 - completedAngle, 90, true);

            canvas.FillColor = Colors.DodgerBlue;
            // Angles run counter-clockwise from 3 o'clock, so 90 is the top. Drawn clockwise, the
            // blue slice runs from 90 to 90 - completedAngle and the gray slice from there back to
            // 90, so the two together cover a full 360.
            canvas.FillArc(center.X - radius, center.Y - radius, radius * 2, radius * 2, 90, 90 - completedAngle, true);

            canvas.FontColor = Colors.Black;
            canvas.FontSize = 16;
            string percentageText = $"{CompletedPercentage:F0}%";
            canvas.DrawString(percentageText, center.X, center.Y, HorizontalAlignment.Center);


        }
    }
}
