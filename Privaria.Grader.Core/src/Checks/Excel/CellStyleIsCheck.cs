using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Every cell in the range uses the named cell style (Good, Bad, Neutral, Heading 1, …). A style built
/// by editing formatting directly is reported by its name, not guessed from how it looks.
/// </summary>
[Check(ExamApp.Excel, "cell_style_is")]
public sealed class CellStyleIsCheck : ExcelCheck<CellStyleIsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, CellStyleIsParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var styles = workbook.Styles;
        int? builtinId = ExcelStyles.BuiltinStyleId(parameters.Style);

        var failing = new List<(CellRef Cell, string ActualName)>();
        foreach (var cell in parameters.ParsedRange.Cells())
        {
            var named = styles.NamedStyleOf(styles.CellFormat(sheet.Cell(cell)?.StyleIndex ?? 0));

            // Built-in id 0 also accepts a cell with no named style, since such a cell renders as
            // the default. A custom style name matches only a style without a built-in id, so a
            // renamed built-in style is not accepted.
            bool ok = builtinId.HasValue
                ? named?.BuiltinId == builtinId.Value || (builtinId.Value == 0 && named == null)
                : named != null && named.BuiltinId == null && TextMatcher.Matches(parameters.Style, named.Name, null);

            // A cell with no named style is reported as Normal.
            if (!ok) failing.Add((cell, named?.Name ?? "Normal"));
        }

        return CheckResult.From(
            failing.Count == 0,
            $"Các ô {parameters.Range} dùng kiểu {parameters.Style}.",
            $"Ô {ExcelLocate.Cells(failing.Select(w => w.Cell).ToList())} chưa dùng kiểu {parameters.Style}.",
            expected: parameters.Style,
            actual: failing.Count == 0 ? parameters.Style : failing[0].ActualName);
    }
}
