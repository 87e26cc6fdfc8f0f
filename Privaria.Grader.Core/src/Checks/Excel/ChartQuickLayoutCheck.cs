/*
 * Grades a chart's Quick Layout: the chart's kind, 3-D flag and the requested layout number form a
 * key into the chart-layouts calibration table, and the stored feature map there is compared with
 * the map ChartLayoutFingerprint.Of reads from the chart. Only features named in the table entry
 * are compared, minus those in the Ignore list, and each mismatch becomes one "feature: actual
 * (cần expected)" item in the failure text.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The chart has a given Quick Layout, compared feature by feature with the preset table.</summary>
[Check(ExamApp.Excel, "chart_quick_layout")]
public sealed class ChartQuickLayoutCheck : ExcelCheck<ChartQuickLayoutParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartQuickLayoutParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        var kind = ChartPresets.KindKey(chart);
        // A 3-D chart of kind K asked for layout 5 gives the key "K3d/layout-5".
        var key = $"{kind}/layout-{parameters.Layout}";
        // A missing or non-object entry is a grading error, not a failed answer.
        if (ChartPresets.Layouts.Find(key) is not JsonObject expected)
            throw new CheckErrorException(
                $"Chưa có dữ liệu hiệu chuẩn Quick Layout {parameters.Layout} cho biểu đồ loại {kind}.", null);
        var actual = ChartLayoutFingerprint.Of(chart);
        // A feature absent from the fingerprint reads as null, so it differs from any stored
        // string value.
        var differences = expected
            .Where(p => !parameters.Ignore.Contains(p.Key) && p.Value?.GetValue<string>() != actual.GetValueOrDefault(p.Key))
            .Select(p => $"{p.Key}: {actual.GetValueOrDefault(p.Key)} (cần {p.Value})")
            .ToList();
        return CheckResult.From(differences.Count == 0,
            $"Biểu đồ có bố cục Layout {parameters.Layout}.",
            $"Bố cục biểu đồ chưa phải Layout {parameters.Layout}: {string.Join("; ", differences)}.",
            $"Layout {parameters.Layout}",
            differences.Count == 0 ? $"Layout {parameters.Layout}" : string.Join("; ", differences));
    }
}

/// <summary>
/// Holds the two calibration tables, which the colour-palette check also reads.
/// </summary>
internal static class ChartPresets
{
    /// <summary>
    /// Each table loads once, on first use.
    /// </summary>
    static readonly Lazy<CalibrationTable> LayoutTable = new(() => CalibrationTable.Load(ExamApp.Excel, "chart-layouts"));
    static readonly Lazy<CalibrationTable> ColorTable = new(() => CalibrationTable.Load(ExamApp.Excel, "chart-colors"));
    public static CalibrationTable Layouts => LayoutTable.Value;
    public static CalibrationTable Colors => ColorTable.Value;

    /// <summary>The preset-table key for a chart: its kind plus a 3-D suffix.</summary>
    public static string KindKey(ExcelChart chart)
        => (chart.Kind ?? throw new CheckErrorException("Biểu đồ không có nhóm dữ liệu nào để xác định loại.", null))
           + (chart.Is3D ? "3d" : "");
}
