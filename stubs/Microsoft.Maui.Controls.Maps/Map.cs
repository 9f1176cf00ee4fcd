// Stand-in for Microsoft.Maui.Controls.Maps / Microsoft.Maui.Maps (not served here): a map that keeps its pins, elements and visible region.
using Microsoft.Maui.Maps;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]

namespace Microsoft.Maui.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public readonly struct Distance
    {
        Distance(double meters) => Meters = meters;
        public double Meters { get; }
        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
        public static Distance FromMiles(double miles) => new(miles * 1609.344);
    }

    public class MapSpan
    {
        MapSpan(Location center, Distance radius) { Center = center; Radius = radius; }
        public Location Center { get; }
        public Distance Radius { get; }
        public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new(center, radius);
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Location Location { get; set; }
        public PinType Type { get; set; }
#pragma warning disable CS0067 // raised by a tap on the marker, which this headless map has none of
        public event EventHandler<PinClickedEventArgs> MarkerClicked;
#pragma warning restore CS0067
    }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }

    public class Polyline : MapElement
    {
        public IList<Location> Geopath { get; } = new List<Location>();
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();
        public IList<MapElement> MapElements { get; } = new List<MapElement>();
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public bool IsTrafficEnabled { get; set; }
        public MapSpan VisibleRegion { get; private set; }
        /// <summary>
        /// VisibleRegion takes the span at once in this stub; in .NET MAUI, MoveToRegion asks the
        /// platform map to move, and VisibleRegion is set later by the handler.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MapsServiceCollectionExtensions
    {
        public static IServiceCollection AddMaps(this IServiceCollection services) => services;
    }
}
