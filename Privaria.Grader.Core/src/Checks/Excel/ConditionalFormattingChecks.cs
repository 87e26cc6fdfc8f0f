/*
 * Grades a worksheet's conditional formatting with three checks, each locating the sheet from its
 * parameter and returning pass or fail with Vietnamese messages plus expected and found values.
 * The icon-set and cellIs checks start from the rules that ConditionalFormats.Covering reports for
 * the parameter range and keep only the wanted rule type. The cellIs check then narrows those
 * rules by operator and formula values, and compares each survivor's differential format with a
 * named preset using the workbook's theme colors.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Cf_None — the sheet has no conditional formatting.</summary>
[Check(ExamApp.Excel, "cf_none")]
public sealed class CfNoneCheck : ExcelCheck<CfNoneParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, CfNoneParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var rules = sheet.ConditionalRules;
        // Counts every rule on the sheet, not just one range, so a single leftover rule anywhere
        // fails the check and its count is reported.
        return CheckResult.From(
            rules.Count == 0,
            $"Trang tính '{sheet.Name}' không còn định dạng có điều kiện.",
            $"Trang tính '{sheet.Name}' vẫn còn {rules.Count} quy tắc định dạng có điều kiện.",
            "0 quy tắc", $"{rules.Count} quy tắc");
    }
}

/// <summary>Cf_IconSet — a rule covering the range whose icon set is the parameter.</summary>
[Check(ExamApp.Excel, "cf_iconset")]
public sealed class CfIconSetCheck : ExcelCheck<CfIconSetParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, CfIconSetParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // An iconSet rule with no iconSet child or attribute is read as 3TrafficLights1, so a rule
        // saved without the attribute still matches that parameter.
        var sets = ConditionalFormats.Covering(sheet, parameters.ParsedRange)
            .Where(r => r.Type == "iconSet")
            .Select(r => r.Rule.Elements().FirstOrDefault(e => e.Name.LocalName == "iconSet")
                ?.Attribute("iconSet")?.Value ?? "3TrafficLights1")
            .ToList();
        // One covering rule with the right set is enough; other covering icon-set rules with
        // different sets do not fail the check.
        bool pass = sets.Any(s => s.Equals(parameters.IconSet, StringComparison.OrdinalIgnoreCase));
        return CheckResult.From(
            pass, $"Vùng {parameters.Range} có định dạng biểu tượng {parameters.IconSet}.",
            sets.Count == 0
                ? $"Vùng {parameters.Range} chưa có định dạng có điều kiện dạng biểu tượng (Icon Sets)."
                : $"Vùng {parameters.Range} đang dùng bộ biểu tượng {string.Join(", ", sets)}, cần {parameters.IconSet}.",
            parameters.IconSet, sets.Count == 0 ? null : string.Join(", ", sets));
    }
}

/// <summary>Cf_CellIsPreset — a cellIs rule with the operator and values, formatted with the preset.</summary>
[Check(ExamApp.Excel, "cf_cell_is_preset")]
public sealed class CfCellIsPresetCheck : ExcelCheck<CfCellIsPresetParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, CfCellIsPresetParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        string op = JsonName(parameters.Operator);
        var rules = ConditionalFormats.Covering(sheet, parameters.ParsedRange)
            .Where(r => r.Type == "cellIs").ToList();
        // Stops early when no cellIs rule covers the range, reporting the wanted operator and
        // values with no found value.
        if (rules.Count == 0)
            return CheckResult.Fail($"Vùng {parameters.Range} chưa có quy tắc tô sáng ô (Highlight Cells Rules).",
                op + " " + string.Join(", ", parameters.Values));
        var preset = ConditionalFormats.Presets.Get<CfPreset>(parameters.Preset);
        // A rule without an operator attribute compares as an empty string, so it never matches.
        var matching = rules.Where(r =>
            (r.Rule.Attribute("operator")?.Value ?? "") == op && SameValues(r, parameters.Values)).ToList();
        if (matching.Count == 0)
        {
            // Lists each covering rule as its operator and formulas, joined by "; ", so the
            // message shows what was saved instead.
            var found = string.Join("; ", rules.Select(r =>
                r.Rule.Attribute("operator")?.Value + " " + string.Join(", ", Formulas(r))));
            return CheckResult.Fail(
                $"Quy tắc định dạng của {parameters.Range} là '{found}', cần {op} {string.Join(", ", parameters.Values)}.",
                op + " " + string.Join(", ", parameters.Values), found);
        }
        // Passes if any rule with the right condition carries the preset's format; Dxf may hand
        // Matches a null format.
        bool pass = matching.Any(r => preset.Matches(Dxf(workbook, r), workbook.ThemeColors));
        return CheckResult.From(
            pass,
            $"Vùng {parameters.Range} được tô theo quy tắc {op} {string.Join(", ", parameters.Values)} với định dạng {parameters.Preset}.",
            "Quy tắc đúng điều kiện nhưng định dạng chưa phải " + parameters.Preset + ".",
            parameters.Preset, pass ? parameters.Preset : "định dạng khác");
    }

    /// <summary>Enum name → the OOXML operator value (lower camel case).</summary>
    private static string JsonName(CfOperator op) =>
        char.ToLowerInvariant(op.ToString()[0]) + op.ToString()[1..];

    /// <summary>
    /// Matches children by local name only, so both formula and f elements are read whatever their
    /// namespace.
    /// </summary>
    private static IEnumerable<string> Formulas(ConditionalRule rule) =>
        rule.Rule.Elements()
            .Where(e => e.Name.LocalName is "formula" or "f")
            .Select(e => e.Value.Trim());

    /// <summary>
    /// Counts must agree and pairs are compared in order. A numeric expected value such as "100"
    /// goes through NumberMatcher against the formula minus its leading '='. Other values are
    /// compared as text with quotes trimmed and case ignored, so "Done" matches ="done".
    /// </summary>
    private static bool SameValues(ConditionalRule rule, IReadOnlyList<string> expected)
    {
        var formulas = Formulas(rule).ToList();
        return formulas.Count == expected.Count && formulas.Zip(expected).All(p =>
            NumberMatcher.TryParse(p.Second, out double e)
                ? NumberMatcher.Matches(e, p.First.TrimStart('='))
                : TextMatcher.Matches(p.Second.Trim('"'), p.First.TrimStart('=').Trim('"'),
                    TextMatchOptions.Default with { IgnoreCase = true }));
    }

    private static XElement? Dxf(ExcelWorkbook workbook, ConditionalRule rule)
    {
        // x14 rules hold their format inline, while the other rules point into the workbook's dxfs
        // list by index.
        if (rule.IsX14)
            return rule.Rule.Element(Xl.X14 + "dxf");
        var dxfId = rule.Rule.Attribute("dxfId")?.Value;
        var dxfs = workbook.Styles.Dxfs;
        if (dxfId is null)
            return null;
        // A missing, unparsable or out-of-range dxfId yields null instead of a format.
        int i = Xl.Int(dxfId, -1);
        return i >= 0 && i < dxfs.Count ? dxfs[i] : null;
    }
}
