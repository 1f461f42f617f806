// Stand-in for BlazorGoogleMaps' GoogleMap component: instead of drawing tiles it shows the map's centre, zoom,
// fitted bounds, markers (a button each, which clicks the marker) and the open info window in a plain element.
using GoogleMapsComponents.Maps;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace GoogleMapsComponents
{
    public class GoogleMap : ComponentBase
    {
        /// <summary>
        /// Injected but never used in this stub.
        /// </summary>
        [Inject] public IJSRuntime JsRuntime { get; set; }

        [Parameter] public string Id { get; set; }

        [Parameter] public MapOptions Options { get; set; }

        [Parameter] public string Height { get; set; }

        public Map InteropObject { get; private set; }

        protected override void OnInitialized()
        {
            // The map is created at once, with no JavaScript call, so InteropObject is set before
            // the first render, whereas BlazorGoogleMaps creates it through JS interop only after
            // the component has rendered.
            InteropObject = new Map(Options) { Changed = () => InvokeAsync(StateHasChanged) };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var map = InteropObject;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "class", "map-stand-in");
            builder.AddAttribute(3, "style", $"height:{Height}; overflow:auto; border:1px solid #ccc; padding:8px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "map-center");
            builder.AddContent(6, $"중심 {map.Center} (zoom {map.Zoom})");
            builder.CloseElement();
            if (map.FittedBounds is { } b)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "map-bounds");
                builder.AddContent(9, $"범위 N {b.North:0.######} S {b.South:0.######} E {b.East:0.######} W {b.West:0.######}");
                builder.CloseElement();
            }
            builder.OpenElement(10, "ol");
            builder.AddAttribute(11, "class", "map-markers");
            foreach (var marker in map.Markers)
            {
                builder.OpenElement(12, "li");
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "map-marker");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create(this, () => marker.Trigger("click")));
                builder.AddContent(16, $"{marker.Options.Label?.Text} @ {marker.Options.Position}");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            if (map.OpenInfoWindow is { } window)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "map-info-window");
                builder.AddMarkupContent(19, window.Options.Content);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
