using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Facts about chart parts that other chart checks share: true/false element values,
/// references that name the same cells written differently, and which series a chart draws.
/// </summary>
internal static class ChartFacts
{
    /// <summary>A chart's kind for messages, with a 3-D note.</summary>
    public static string Describe(ExcelChart chart) => (chart.Kind ?? "?") + (chart.Is3D ? " 3-D" : "");

    /// <summary>Reads a boolean element: an absent element is false, one without a value is true.</summary>
    public static bool Flag(System.Xml.Linq.XElement? element)
        => element != null && Xl.IsTrue(element.Attribute("val")?.Value, true);

    /// <summary>Do two references name the same range, whatever sheet qualification they carry?</summary>
    public static bool SameRef(string? actual, string expected, string? defaultSheet)
    {
        // An unparseable reference on either side never matches, and neither does a series with no
        // reference at all.
        if (actual == null || !QualifiedRef.TryParse(actual, out var actualRef)
            || !QualifiedRef.TryParse(expected, out var expectedRef))
            return false;
        // The ranges must be equal; the sheet is compared only when the series names one and a
        // sheet is known from the expectation or the default. "B2:B5" therefore matches
        // "Data!B2:B5" when the default sheet is Data.
        return actualRef.Range == expectedRef.Range
            && (actualRef.Sheet == null || (expectedRef.Sheet ?? defaultSheet) is not { } sheet
                || ExcelWorkbook.SameSheetName(actualRef.Sheet, sheet));
    }

    /// <summary>Does any series draw exactly these values and/or categories?</summary>
    public static bool HasSeries(ExcelChart chart, string dataSheet, string? values, string? categories)
        => chart.Series.Any(s =>
            (values == null || SameRef(s.ValuesRef, values, dataSheet))
            && (categories == null || SameRef(s.CategoriesRef, categories, dataSheet)));

    /// <summary>What a series's data labels show and where they sit, resolving the group-level defaults.</summary>
    public static DataLabelSettings Labels(System.Xml.Linq.XElement group, System.Xml.Linq.XElement series)
    {
        var own = series.Element(Xl.C + "dLbls");
        var shared = group.Element(Xl.C + "dLbls");
        // A flag written on the series wins over the group's, even when the series sets it to
        // false.
        bool Setting(string name)
        {
            var ownFlag = own?.Element(Xl.C + name);
            return ownFlag != null ? Flag(ownFlag) : Flag(shared?.Element(Xl.C + name));
        }
        // A deleted label set on the series hides every label, whatever the group-level dLbls asks
        // for.
        if (Flag(own?.Element(Xl.C + "delete")))
            return new DataLabelSettings(false, false, null);
        // The position comes from the series first and then the group; null means the chart type's
        // default, see DefaultLabelPosition.
        var position = (own?.Element(Xl.C + "dLblPos") ?? shared?.Element(Xl.C + "dLblPos"))?.Attribute("val")?.Value;
        var other = Setting("showCatName") || Setting("showSerName") || Setting("showPercent")
                    || Setting("showLegendKey") || Setting("showBubbleSize");
        return new DataLabelSettings(Setting("showVal"), other, position);
    }

    /// <summary>
    /// Where Excel places unpositioned data labels, by chart type.
    /// </summary>
    public static string? DefaultLabelPosition(System.Xml.Linq.XElement group) => group.Name.LocalName switch
    {
        "barChart" when (group.Element(Xl.C + "grouping")?.Attribute("val")?.Value ?? "clustered") == "clustered" => "outEnd",
        "barChart" or "bar3DChart" => "ctr",
        "pieChart" or "pie3DChart" or "ofPieChart" => "bestFit",
        "lineChart" or "line3DChart" or "scatterChart" => "r",
        _ => null,
    };
}
