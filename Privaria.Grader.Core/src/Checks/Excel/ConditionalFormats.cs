/*
 * Supports conditional-format checks with the lazily loaded "cf-presets" calibration table, a
 * filter for rules covering a range, and color resolution.
 */
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

internal static class ConditionalFormats
{
    private static readonly Lazy<CalibrationTable> PresetTable = new(() => CalibrationTable.Load(Privaria.Exam.Package.ExamApp.Excel, "cf-presets"));

    public static CalibrationTable Presets => PresetTable.Value;

    /// <summary>
    /// A rule qualifies when each cell of the range lies in one of its ranges, even if the cells
    /// span several of them.
    /// </summary>
    public static IEnumerable<ConditionalRule> Covering(ExcelWorksheet sheet, RangeRef range)
        => sheet.ConditionalRules.Where(r => range.Cells().All(c => r.Ranges.Any(x => x.Contains(c))));

    public static Rgb? Color(XElement? color, ThemeColors theme)
    {
        if (color is null) return null;
        if (Rgb.TryParse(color.Attribute("rgb")?.Value, out var rgb)) return rgb;
        // A literal rgb value takes precedence. Otherwise a theme index is looked up and tinted,
        // with tint 0 when absent.
        return color.Attribute("theme")?.Value is { } t && theme.FindSpreadsheetIndex(Xl.Int(t)) is { } hex
            ? ColorMatcher.ApplyTint(hex, Xl.Double(color.Attribute("tint")?.Value) ?? 0)
            : null;
    }
}
