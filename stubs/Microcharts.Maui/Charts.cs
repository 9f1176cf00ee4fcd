// Stand-in for the Microcharts library (not served here): chart data objects that keep their entries.
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float? value) => Value = value;
        public float? Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
        public SKColor ValueLabelColor { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Array.Empty<ChartEntry>();
        public float LabelTextSize { get; set; }
        public SKColor BackgroundColor { get; set; }
    }

    public class BarChart : Chart { }
}
