using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// A chart layout's fingerprint: the features a Quick Layout preset sets, read from the chart's parts.
/// </summary>
public static class ChartLayoutFingerprint
{
    /// <summary>
    /// One chart's fingerprint: which of the <see cref="Features"/> its rendering shows, and how.
    /// Each value is a single-word token (<c>"none"</c>/<c>"above"</c>/<c>"overlay"</c>;
    /// <c>"noKeys"</c>/<c>"keys"</c>) or a description a human can act on (a data-label list with
    /// its resolved position, an axis's visibility, which gridline kinds it has).
    /// </summary>
    public static Dictionary<string, string> Of(ExcelChart chart)
    {
        var root = chart.ChartElement;
        var title = !chart.HasTitle ? "none"
            : ChartFacts.Flag(root.Element(Xl.C + "title")?.Element(Xl.C + "overlay")) ? "overlay" : "above";

        var legend = chart.Legend;
        // A legend without legendPos counts as "r", matching the default right-hand placement.
        var legendPosition = legend == null ? "none" : legend.Element(Xl.C + "legendPos")?.Attribute("val")?.Value ?? "r";

        var dataTable = chart.DataTable;
        var table = dataTable == null ? "none" : ChartFacts.Flag(dataTable.Element(Xl.C + "showKeys")) ? "keys" : "noKeys";

        // The first series of the first group stands for the chart's data labels.
        var group = chart.Groups.FirstOrDefault();
        // Only the first series of the first group is read; a chart with no group or no series
        // reports "none".
        var series = group?.Elements(Xl.C + "ser").FirstOrDefault();
        var labelSetting = "none";
        if (group != null && series != null)
        {
            var own = series.Element(Xl.C + "dLbls");
            var shared = group.Element(Xl.C + "dLbls");
            // The tokens keep this order, so a single series showing values and percentages always
            // reads "val+pct" and compares as one string.
            var what = new[] { ("val", "showVal"), ("cat", "showCatName"),
                               ("ser", "showSerName"), ("pct", "showPercent") }
                .Where(p => !ChartFacts.Flag(own?.Element(Xl.C + "delete")) &&
                            (own?.Element(Xl.C + p.Item2) is { } o ? ChartFacts.Flag(o)
                                                                   : ChartFacts.Flag(shared?.Element(Xl.C + p.Item2)))).Select(p => p.Item1).ToList();
            // When no label content is shown the position is ignored and the feature stays "none".
            if (what.Count > 0)
            {
                // An unset position is reported as "default" rather than being resolved for the
                // chart type, so preset entries must use the same token.
                var position = (own?.Element(Xl.C + "dLblPos") ?? shared?.Element(Xl.C + "dLblPos"))?.Attribute("val")?.Value
                               ?? "default";
                labelSetting = string.Join("+", what) + "@" + position;
            }
        }

        // The keys here must stay in step with Features and with the keys in the calibration
        // table.
        return new Dictionary<string, string>
        {
            ["title"] = title, ["legend"] = legendPosition, ["dataLabels"] = labelSetting, ["dataTable"] = table,
            ["valueAxis"] = AxisShown(chart.ValueAxis), ["categoryAxis"] = AxisShown(chart.CategoryAxis),
            ["valueAxisTitle"] = AxisTitled(chart.ValueAxis), ["categoryAxisTitle"] = AxisTitled(chart.CategoryAxis),
            ["valueGridlines"] = AxisGridlines(chart.ValueAxis), ["categoryGridlines"] = AxisGridlines(chart.CategoryAxis),
        };
    }

    /// <summary>
    /// The feature keys <see cref="Of"/> returns.
    /// </summary>
    public static readonly IReadOnlyList<string> Features = new[]
    {
        "title", "legend", "dataLabels", "dataTable",
        "valueAxis", "categoryAxis", "valueAxisTitle", "categoryAxisTitle", "valueGridlines", "categoryGridlines",
    };

    /// <summary>Whether an axis is shown, hidden, or not on the chart at all.</summary>
    internal static string AxisShown(XElement? axis) => axis == null ? "n/a"
        : ChartFacts.Flag(axis.Element(Xl.C + "delete")) ? "hidden" : "shown";

    /// <summary>An axis's title setting, which only means something when the axis is showing.</summary>
    internal static string AxisTitled(XElement? axis) => axis == null ? "n/a"
        : axis.Element(Xl.C + "title") != null && !ChartFacts.Flag(axis.Element(Xl.C + "delete")) ? "yes" : "no";

    /// <summary>The major/minor gridline description of an axis, or n/a if the chart has none there.</summary>
    internal static string AxisGridlines(XElement? axis) => axis == null ? "n/a"
        : string.Join("+", new[] { ("major", "majorGridlines"), ("minor", "minorGridlines") }
            .Where(g => axis.Element(Xl.C + g.Item2) != null).Select(g => g.Item1).DefaultIfEmpty("none"));
}
