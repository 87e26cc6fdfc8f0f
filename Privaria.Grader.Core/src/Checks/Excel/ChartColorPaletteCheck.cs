using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The chart is drawn in a named colour palette (the Change Colors picker).</summary>
[Check(ExamApp.Excel, "chart_color_palette")]
public sealed class ChartColorPaletteCheck : ExcelCheck<ChartColorPaletteParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartColorPaletteParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        // Palette names are looked up in lower case without hyphens, as the extractor stores them,
        // so "Colorful-1" and "colorful1" name the same palette.
        var preset = ChartPresets.Colors.Get<ColorPaletteFingerprint>(ChartColorPaletteParameters.Key(parameters.Palette));
        var actual = chart.ColorStyleId;
        // A chart with no colour style id reads as null and fails whenever the preset gives an id,
        // and it is reported as the default.
        return CheckResult.From(actual == preset.ColorStyleId,
            "Biểu đồ dùng bảng màu " + parameters.Palette + ".",
            "Bảng màu của biểu đồ chưa phải " + parameters.Palette + ".",
            $"{parameters.Palette} (id {preset.ColorStyleId})", actual is null ? "mặc định" : $"id {actual}");
    }
}
