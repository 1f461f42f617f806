// Stand-in for the BlazorGoogleMaps package (not served here) and the map renderer behind it: the GoogleMapsComponents.Maps
// types MonitoringMap calls. The map keeps its centre, zoom, markers, open info window and fitted bounds in memory
// (bounds computed for real) and the GoogleMap component shows them in a plain element.
using Microsoft.JSInterop;
using OneOf;

namespace GoogleMapsComponents.Maps
{
    public enum MapTypeId
    {
        Roadmap,
        Satellite,
        Hybrid,
        Terrain,
    }

    public class LatLngLiteral
    {
        public double Lat { get; set; }
        public double Lng { get; set; }

        public override string ToString() => $"{Lat:0.######}, {Lng:0.######}";
    }

    public class LatLngBoundsLiteral
    {
        public double North { get; set; }
        public double South { get; set; }
        public double East { get; set; }
        public double West { get; set; }
    }

    public class Padding
    {
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
    }

    public class MapTypeStyle
    {
        public string featureType { get; set; }
        public string elementType { get; set; }
        public object[] stylers { get; set; }
    }

    public class MapOptions
    {
        public bool StreetViewControl { get; set; }
        public int Zoom { get; set; }
        public LatLngLiteral Center { get; set; }
        public MapTypeId MapTypeId { get; set; }
        public MapTypeStyle[] Styles { get; set; }
    }

    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Icon
    {
        public string Url { get; set; }
        public Point Anchor { get; set; }
        public Size ScaledSize { get; set; }
    }

    public class MarkerLabel
    {
        public string Text { get; set; }
        public string FontSize { get; set; }
        public string ClassName { get; set; }

        public override string ToString() => Text;
    }

    public class MarkerOptions
    {
        public LatLngLiteral Position { get; set; }
        public Map Map { get; set; }
        public int? ZIndex { get; set; }
        public Icon Icon { get; set; }
        public MarkerLabel Label { get; set; }
    }

    public class InfoWindowOptions
    {
        public LatLngLiteral Position { get; set; }
        public string Content { get; set; }
    }

    public class MouseEvent
    {
        public bool Stopped { get; private set; }

        public Task Stop()
        {
            Stopped = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The map itself: what the GoogleMap component shows.
    /// </summary>
    public class Map
    {
        private readonly List<Marker> _markers = new();

        internal Action Changed { get; set; }

        public LatLngLiteral Center { get; private set; }

        public int Zoom { get; private set; }

        public IReadOnlyList<Marker> Markers => _markers;

        public InfoWindow OpenInfoWindow { get; internal set; }

        public LatLngBoundsLiteral FittedBounds { get; private set; }

        public Map(MapOptions options)
        {
            Center = options?.Center ?? new LatLngLiteral();
            Zoom = options?.Zoom ?? 1;
        }

        public Task PanTo(LatLngLiteral position)
        {
            Center = position;
            Changed?.Invoke();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Centres on the bounds and takes the largest zoom at which they fit a 256-pixel tile.
        /// </summary>
        public Task FitBounds(LatLngBoundsLiteral bounds, OneOf<int, Padding> padding)
        {
            FittedBounds = bounds;
            Center = new LatLngLiteral { Lat = (bounds.North + bounds.South) / 2, Lng = (bounds.East + bounds.West) / 2 };
            var span = Math.Max(bounds.North - bounds.South, bounds.East - bounds.West);
            // Padding is ignored, and the span is read as plain degrees on one 256-pixel tile,
            // whereas Google Maps fits the bounds to the map's own size and padding in its
            // projection; for example, a span of 0.36 degrees gives 360 / 0.36 = 1000, whose log2
            // is about 9.97, so the zoom is 9.
            Zoom = span <= 0 ? 21 : Math.Clamp((int)Math.Floor(Math.Log2(360 / span)), 0, 21);
            Changed?.Invoke();
            return Task.CompletedTask;
        }

        internal void Add(Marker marker)
        {
            _markers.Add(marker);
            Changed?.Invoke();
        }

        internal void Remove(Marker marker)
        {
            _markers.Remove(marker);
            Changed?.Invoke();
        }
    }

    public class Marker
    {
        private readonly Dictionary<string, List<Func<MouseEvent, Task>>> _listeners = new();

        public MarkerOptions Options { get; }

        public Map Map { get; private set; }

        private Marker(MarkerOptions options)
        {
            Options = options;
        }

        public static Task<Marker> CreateAsync(IJSRuntime jsRuntime, MarkerOptions options)
        {
            var marker = new Marker(options);
            marker.SetMap(options.Map);
            return Task.FromResult(marker);
        }

        public Task SetMap(Map map)
        {
            Map?.Remove(this);
            Map = map;
            Map?.Add(this);
            return Task.CompletedTask;
        }

        public Task<MarkerLabel> GetLabel() => Task.FromResult(Options.Label);

        public Task AddListener<T>(string eventName, Func<T, Task> handler) where T : MouseEvent
        {
            if (!_listeners.TryGetValue(eventName, out var handlers)) _listeners[eventName] = handlers = new();
            handlers.Add(e => handler((T)e));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the marker's listeners for the event, as a click on the drawn marker would.
        /// </summary>
        public async Task Trigger(string eventName)
        {
            foreach (var handler in _listeners.GetValueOrDefault(eventName) ?? new())
            {
                await handler(new MouseEvent());
            }
        }
    }

    public class InfoWindow
    {
        public InfoWindowOptions Options { get; }

        private InfoWindow(InfoWindowOptions options)
        {
            Options = options;
        }

        public static Task<InfoWindow> CreateAsync(IJSRuntime jsRuntime, InfoWindowOptions options) => Task.FromResult(new InfoWindow(options));

        public Task Open(Map map)
        {
            // A map shows only one info window here, and opening another replaces it, whereas
            // Google Maps can keep several info windows open at once.
            map.OpenInfoWindow = this;
            map.Changed?.Invoke();
            return Task.CompletedTask;
        }
    }

    public class LatLngBounds
    {
        private LatLngBoundsLiteral _bounds;

        public static Task<LatLngBounds> CreateAsync(IJSRuntime jsRuntime) => Task.FromResult(new LatLngBounds());

        public Task<bool> IsEmpty() => Task.FromResult(_bounds == null);

        public Task Extend(LatLngLiteral point)
        {
            // Each axis takes a plain minimum and maximum, so bounds across the 180th meridian
            // stretch over the whole globe here, whereas Google Maps' LatLngBounds extends across
            // that meridian the shorter way.
            _bounds = _bounds == null
                ? new LatLngBoundsLiteral { North = point.Lat, South = point.Lat, East = point.Lng, West = point.Lng }
                : new LatLngBoundsLiteral
                {
                    North = Math.Max(_bounds.North, point.Lat),
                    South = Math.Min(_bounds.South, point.Lat),
                    East = Math.Max(_bounds.East, point.Lng),
                    West = Math.Min(_bounds.West, point.Lng),
                };
            return Task.CompletedTask;
        }

        public Task<LatLngBoundsLiteral> ToJson() => Task.FromResult(_bounds);
    }
}
