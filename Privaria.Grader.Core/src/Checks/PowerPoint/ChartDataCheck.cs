/*
 * Grades two checks on a chart shape found through Charts.Find on the chosen slide. ChartDataCheck
 * compares the series count, names, values and categories with the parameters and gathers every
 * mismatch into one failure message. ChartDataTableCheck requires a data table in the plot area
 * and can also require a given legend-key setting.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Dữ liệu biểu đồ: số chuỗi, tên chuỗi, giá trị, danh mục gần khớp.</summary>
[Check(ExamApp.PowerPoint, "chart_data_matches")]
internal sealed class ChartDataCheck : PptCheck<ChartDataParameters>
{
    protected override CheckResult Grade(PptContext context, ChartDataParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var chart = Charts.Find(context, slide, parameters.Shape);
        // Series from every chart group are flattened into one list in document order, so the
        // expected series are matched to them by position.
        var series = Charts.Groups(chart.Chart).SelectMany(g => g.Elements(PptNs.C + "ser")).ToList();
        var issues = new List<string>();
        // A count mismatch does not stop grading: Zip below pairs only up to the shorter list, so
        // the overlapping series are still checked.
        if (series.Count != parameters.Series.Count)
            issues.Add($"biểu đồ có {series.Count} chuỗi dữ liệu, cần {parameters.Series.Count}");
        foreach (var (expectedSeries, chartSeries) in parameters.Series.Zip(series))
        {
            var name = string.Join(" ", Charts.Cache(chartSeries.Element(PptNs.C + "tx")));
            // A null expected name skips the name check, while values are always compared.
            if (expectedSeries.Name is { } expectedName && !TextMatcher.Matches(expectedName, name, SlideSelector.Loose))
                issues.Add($"tên chuỗi là \"{name}\", cần \"{expectedName}\"");
            var values = Charts.Cache(chartSeries.Element(PptNs.C + "val"));
            // The values must have the same count and match pairwise within the tolerance.
            if (values.Count != expectedSeries.Values.Count
                || !expectedSeries.Values.Zip(values).All(p => NumberMatcher.Matches(p.First, p.Second, parameters.Tolerance)))
                issues.Add($"giá trị chuỗi \"{name}\" là {string.Join(", ", values)}");
            var categories = Charts.Cache(chartSeries.Element(PptNs.C + "cat"));
            // Categories are checked only when some are expected. An empty list accepts any
            // categories.
            if (parameters.Categories.Count > 0
                && (categories.Count != parameters.Categories.Count
                    || !parameters.Categories.Zip(categories).All(p => TextMatcher.Matches(p.First, p.Second, SlideSelector.Loose))))
                issues.Add($"danh mục là {string.Join(", ", categories)}");
        }
        // Distinct collapses repeated messages, such as the same category mismatch reported once
        // per series.
        return CheckResult.From(issues.Count == 0, "Dữ liệu biểu đồ khớp yêu cầu.",
            "Dữ liệu biểu đồ chưa khớp: " + string.Join("; ", issues.Distinct()) + ".");
    }
}

/// <summary>Biểu đồ hiện bảng dữ liệu (c:dTable) và khóa chú giải.</summary>
[Check(ExamApp.PowerPoint, "chart_data_table_shown")]
internal sealed class ChartDataTableCheck : PptCheck<ChartDataTableParameters>
{
    protected override CheckResult Grade(PptContext context, ChartDataTableParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var chart = Charts.Find(context, slide, parameters.Shape);
        var table = chart.Chart.Element(PptNs.C + "plotArea")?.Element(PptNs.C + "dTable");
        if (table is null)
            return CheckResult.Fail($"Biểu đồ trên {slide} chưa hiện bảng dữ liệu.");
        // A missing showKeys element or attribute reads as false, so the keys count as hidden.
        var keys = table.Element(PptNs.C + "showKeys")?.Attribute("val")?.Value is "1" or "true";
        // A null ShowKeys accepts either state once the table exists.
        return CheckResult.From(parameters.ShowKeys is not { } show || keys == show,
            "Biểu đồ hiện bảng dữ liệu đúng yêu cầu.",
            keys
                ? "Bảng dữ liệu đang hiện khóa chú giải."
                : "Bảng dữ liệu chưa hiện khóa chú giải (legend keys).",
            parameters.ShowKeys?.ToString(),
            keys.ToString());
    }
}
