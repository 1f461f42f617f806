// Stand-in for the AntDesign.Charts package (not served here) and the chart renderer behind it: Line and DualAxes
// with the config types the dashboard sets. Instead of drawing, each chart shows the data it is given as a table,
// one column per field its config plots.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AntDesign.Charts
{
    public interface IChartComponent
    {
    }

    public enum GeometryType
    {
        Line,
        Column,
    }

    public class YAxisLabel
    {
        public bool AutoRotate { get; set; }
    }

    public class YAxis
    {
        public int TickCount { get; set; }
        public YAxisLabel Label { get; set; }
    }

    public class Geometry
    {
        public GeometryType Type { get; set; }
        public string XField { get; set; }
        public string YField { get; set; }
    }

    public class LineConfig
    {
        public string XField { get; set; }
        public string YField { get; set; }
        public string SeriesField { get; set; }
        public Dictionary<string, YAxis> YAxis { get; set; }
        public string Format { get; set; }
    }

    public class DualAxesConfig
    {
        public string Padding { get; set; }
        public object[] Data { get; set; }
        public string XField { get; set; }
        public Dictionary<string, YAxis> YAxis { get; set; }
        public Geometry[] Geometries { get; set; }
    }

    public abstract class ChartComponent : ComponentBase, IChartComponent
    {
        /// <summary>
        /// A field of a data row: a dictionary entry (an ExpandoObject) or a property.
        /// </summary>
        protected static object Field(object row, string name)
        {
            if (row is IDictionary<string, object> dictionary) return dictionary.TryGetValue(name, out var value) ? value : null;
            return row?.GetType().GetProperty(name)?.GetValue(row);
        }

        protected static void RenderTable(RenderTreeBuilder builder, string cssClass, IEnumerable<object> rows, IReadOnlyList<string> fields)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "tr");
            foreach (var field in fields)
            {
                builder.OpenElement(3, "th");
                builder.AddContent(4, field);
                builder.CloseElement();
            }
            builder.CloseElement();
            foreach (var row in rows)
            {
                builder.OpenElement(5, "tr");
                foreach (var field in fields)
                {
                    builder.OpenElement(6, "td");
                    builder.AddContent(7, Field(row, field));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// One row per data point, ordered by series, with the x, y and series fields of the config.
    /// </summary>
    public class Line : ChartComponent
    {
        [Parameter] public object[] Data { get; set; }
        [Parameter] public LineConfig Config { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var fields = new[] { Config?.SeriesField, Config?.XField, Config?.YField }.Where(f => f != null).ToList();
            var rows = (Data ?? Array.Empty<object>()).OrderBy(row => Field(row, Config?.SeriesField ?? "")?.ToString());
            RenderTable(builder, "chart-line", rows, fields);
        }
    }

    /// <summary>
    /// One table per data set, with every field of its rows.
    /// </summary>
    public class DualAxes : ChartComponent
    {
        [Parameter] public object[] Data { get; set; }
        [Parameter] public DualAxesConfig Config { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            foreach (var set in Data ?? Array.Empty<object>())
            {
                var rows = (set as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                var fields = rows.FirstOrDefault() is { } first
                    ? (first as IDictionary<string, object>)?.Keys.ToList() ?? first.GetType().GetProperties().Select(p => p.Name).ToList()
                    : new List<string>();
                builder.OpenRegion(0);
                RenderTable(builder, "chart-dual-axes", rows, fields);
                builder.CloseRegion();
            }
        }
    }
}
