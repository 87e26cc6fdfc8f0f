/*
 * Grades the alignment of each cell in a step's range. It resolves the cell's format from its
 * style index and reads the alignment attributes, filling in defaults where they are absent. Only
 * the properties the step sets are compared. Failing cells are collected with a description of
 * what they actually have; the result names every failing cell but shows only the first cell's
 * description as the actual value.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Each cell's alignment matches the requested horizontal/vertical position, indent and wrap-text.
/// Only the properties named in the step are compared; the rest are left to how Excel defaulted them.
/// </summary>
[Check(ExamApp.Excel, "cell_alignment")]
public sealed class CellAlignmentCheck : ExcelCheck<CellAlignmentParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, CellAlignmentParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var failing = new List<(CellRef Cell, string Description)>();

        foreach (var cell in parameters.ParsedRange.Cells())
        {
            // A missing cell or style index falls back to format 0, so empty cells are graded
            // against the workbook's default format.
            var style = workbook.Styles.CellFormat(sheet.Cell(cell)?.StyleIndex ?? 0);
            var alignment = style.Alignment;
            // When the attribute or the whole alignment element is absent, horizontal becomes
            // general, vertical becomes bottom and indent becomes 0.
            var horizontal = alignment?.Attribute("horizontal")?.Value ?? "general";
            var vertical = alignment?.Attribute("vertical")?.Value ?? "bottom";
            var indent = Xl.Int(alignment?.Attribute("indent")?.Value, 0);
            var wrap = Xl.IsTrue(alignment?.Attribute("wrapText")?.Value);

            // A null parameter leaves that property unchecked, and the text comparisons ignore
            // case. For example, Horizontal "center" with the others null passes a cell with
            // horizontal="CENTER", whatever its vertical, indent or wrap.
            var pass =
                (parameters.Horizontal == null || horizontal.Equals(parameters.Horizontal, StringComparison.OrdinalIgnoreCase)) &&
                (parameters.Vertical == null || vertical.Equals(parameters.Vertical, StringComparison.OrdinalIgnoreCase)) &&
                (parameters.Indent == null || indent == parameters.Indent) &&
                (parameters.Wrap == null || wrap == parameters.Wrap);

            if (!pass) failing.Add((cell, Describe(horizontal, vertical, indent, wrap)));
        }

        // Describe drops null properties, so the expected text lists only the checked ones, such
        // as "ngang center, xuống dòng". Failing descriptions always list all four.
        var expected = Describe(parameters.Horizontal, parameters.Vertical, parameters.Indent, parameters.Wrap);
        return CheckResult.From(
            failing.Count == 0,
            $"Căn lề các ô {parameters.Range} đúng yêu cầu.",
            $"Căn lề chưa đúng ở {ExcelLocate.Cells(failing.Select(w => w.Cell).ToList())}.",
            expected: expected,
            actual: failing.Count == 0 ? expected : failing[0].Description);
    }

    private static string Describe(string? horizontal, string? vertical, int? indent, bool? wrap) =>
        string.Join(", ", new[]
        {
            horizontal == null ? null : $"ngang {horizontal}",
            vertical == null ? null : $"dọc {vertical}",
            indent == null ? null : $"thụt {indent}",
            wrap == null ? null : wrap.Value ? "xuống dòng" : "không xuống dòng",
        }.OfType<string>());
}
