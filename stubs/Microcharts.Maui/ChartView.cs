// Stand-in for Microcharts.Maui (not served here): the view that holds a chart, and its builder call.
namespace Microcharts.Maui
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }

    public static class MicrochartsExtensions
    {
        public static MauiAppBuilder UseMicrocharts(this MauiAppBuilder builder) => builder;
    }
}
