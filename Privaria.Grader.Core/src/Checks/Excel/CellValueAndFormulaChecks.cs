/*
 * Defines four Excel grading checks, each tied to a check name by its Check attribute. Each one
 * finds the named worksheet, walks the cells of a range, collects the cells that fail and builds a
 * pass or fail result whose message lists those cells. cell_value_equals compares saved cell
 * values with literal JSON values or with the results of a formula evaluated for each cell. The
 * other three inspect a cell's parsed formula: whether it contains listed defined names, whether
 * it has no cell references, and whether it references one target cell.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Saved results of a range equal the given values (or, with a compute formula, that formula's results).
/// </summary>
[Check(ExamApp.Excel, "cell_value_equals")]
public sealed class CellValueEqualsCheck : ExcelCheck<CellValueEqualsParameters>
{
    /// <summary>
    /// Builds one expected value per cell, in the order range.Cells() yields them, and compares
    /// them by position. Every mismatched cell is listed, but only the first is reported with its
    /// wanted and actual values.
    /// </summary>
    protected override CheckResult Grade(
        ExcelWorkbook workbook, CheckContext context, CellValueEqualsParameters parameters)
    {
        ExcelWorksheet sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var range = RangeRef.Parse(parameters.Range);
        var cells = range.Cells().ToList();

        // When Compute is set, it takes precedence over Expected.
        var expected = parameters.Compute is { } formula
            ? Computed(workbook, sheet, range, ExcelFormula.Parse(formula))
            : Literal(parameters.Expected, cells.Count);

        var wrong = new List<(CellRef At, CellValue Want, CellValue Got)>();
        for (int i = 0; i < cells.Count; i++)
        {
            ExcelCell? cell = sheet.Cell(cells[i]);
            // Throws only when the formula cell has no saved result and a non-empty value is
            // expected; an empty expectation falls through and matches the blank value.
            if (cell is { HasFormula: true } && cell.Value.IsBlank)
            {
                // A formula cell without a saved result cannot be compared with a non-empty
                // expectation; the file has to be saved again by Excel first.
                if (!expected[i].IsEmpty)
                {
                    throw new CheckErrorException(
                        $"Ô {cells[i]} có công thức nhưng tệp chưa lưu giá trị đã tính. " +
                        "Hãy mở tệp bằng Excel, lưu lại rồi chấm lại.");
                }
            }

            // A cell absent from the sheet is compared as Blank.
            CellValue actual = cell?.Value ?? CellValue.Blank;
            if (!ValuesMatch(expected[i], actual, parameters.Tolerance, parameters)) wrong.Add((cells[i], expected[i], actual));
        }

        if (wrong.Count == 0)
            return CheckResult.Pass($"Giá trị các ô {parameters.Range} đúng.");

        (CellRef at, var want, CellValue got) = wrong[0];
        return CheckResult.Fail(
            $"Giá trị chưa đúng ở {ExcelLocate.Cells(wrong.Select(w => w.At).ToList(), 5)}: " +
            $"ô {at} là \"{got.Display}\", cần \"{want.Display}\".",
            want.Display, got.Display);
    }

    /// <summary>
    /// The expected kind decides the comparison, and the actual value must have that same kind. For
    /// example, expected number 3 against the text "3" fails. Numbers use the tolerance, bools are
    /// compared exactly through their Number, errors by exact text, and text goes through
    /// TextMatcher with the given options.
    /// </summary>
    internal static bool ValuesMatch(CellValue expected, CellValue actual, double tolerance, TextMatchOptions options)
    {
        return expected.Kind switch
        {
            CellValueKind.Blank => actual.IsEmpty,
            CellValueKind.Number =>
                actual.Kind == CellValueKind.Number && NumberMatcher.Matches(expected.Number, actual.Number, tolerance),
            CellValueKind.Bool => actual.Kind == CellValueKind.Bool && actual.Number == expected.Number,
            CellValueKind.Error => actual.Kind == CellValueKind.Error && actual.Text == expected.Text,
            _ =>
                // A blank written as "" counts as nothing, the same as leaving the cell empty.
                expected.Text.Length == 0
                    ? actual.IsEmpty
                    : actual.Kind == CellValueKind.Text && TextMatcher.Matches(expected.Text, actual.Text, options),
        };
    }

    /// <summary>
    /// Null, arrays and objects all become Blank, and so mean "expect an empty cell".
    /// </summary>
    internal static CellValue FromJson(JsonNode? node) => node?.GetValueKind() switch
    {
        System.Text.Json.JsonValueKind.Number => CellValue.Of(node!.GetValue<double>()),
        System.Text.Json.JsonValueKind.String => CellValue.Of(node!.GetValue<string>()),
        System.Text.Json.JsonValueKind.True => CellValue.Of(true),
        System.Text.Json.JsonValueKind.False => CellValue.Of(false),
        _ => CellValue.Blank,
    };

    /// <summary>
    /// An array supplies values in cell order, one element per cell. A scalar is repeated for every
    /// cell, so Expected 0 over A1:A3 gives three zeros.
    /// </summary>
    private static List<CellValue> Literal(JsonNode? expected, int count) =>
        expected is JsonArray array
            ? array.Select(FromJson).ToList()
            : Enumerable.Repeat(FromJson(expected), count).ToList();

    /// <summary>
    /// Each cell evaluates the formula shifted by its offset from the range start. For range B2:B4,
    /// cell B4 uses row offset 2 and column offset 0, and the evaluation is done in the context of
    /// the checked sheet.
    /// </summary>
    private static List<CellValue> Computed(ExcelWorkbook workbook, ExcelWorksheet sheet, RangeRef range, ExcelFormula formula)
    {
        IFormulaSource source = ExcelLocate.FormulaSource(workbook);
        return range.Cells()
            .Select(cell => FormulaEvaluator.Evaluate(
                formula.Shift(cell.Row - range.Start.Row, cell.Column - range.Start.Column),
                source,
                sheet.Name))
            .ToList();
    }
}

/// <summary>
/// A cell formula uses every listed defined name ("công thức phải sử dụng vùng tên").
/// </summary>
[Check(ExamApp.Excel, "formula_uses_name")]
public sealed class FormulaUsesNameCheck : ExcelCheck<FormulaUsesNameParameters>
{
    /// <summary>
    /// A cell fails if it has no formula or lacks any listed name, with names compared ignoring
    /// case. An empty Names list lets every formula cell pass.
    /// </summary>
    protected override CheckResult Grade(
        ExcelWorkbook workbook, CheckContext context, FormulaUsesNameParameters parameters)
    {
        ExcelWorksheet sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var wrong = parameters.ParsedRange.Cells()
            .Where(c =>
            {
                ExcelFormula? formula = sheet.Cell(c)?.Formula;
                return formula is null
                    || !parameters.Names.All(n => formula.Names.Contains(n, StringComparer.OrdinalIgnoreCase));
            })
            .ToList();

        // The joined names serve both as the message text and as the expected value of the result.
        string names = string.Join(", ", parameters.Names);
        return CheckResult.From(
            wrong.Count == 0,
            $"Công thức dùng tên vùng {names}.",
            $"Công thức ở {ExcelLocate.Cells(wrong, 5)} chưa dùng đủ tên vùng {names}.",
            names,
            wrong.Count == 0 ? names : $"thiếu ở {ExcelLocate.Cells(wrong, 5)}");
    }
}

/// <summary>
/// A cell formula holds no <c>A1</c> reference and does hold a formula.
/// </summary>
[Check(ExamApp.Excel, "formula_has_no_cell_ref")]
public sealed class FormulaHasNoCellRefCheck : ExcelCheck<SheetRangeParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, SheetRangeParameters parameters)
    {
        ExcelWorksheet sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // A blank cell has no formula, so it fails this check rather than skipping it.
        var wrong = parameters.ParsedRange.Cells()
            .Where(c =>
            {
                ExcelFormula? formula = sheet.Cell(c)?.Formula;
                // Any reference at all fails the cell, whether to a single cell or a range.
                return formula is null || formula.References.Any();
            })
            .ToList();

        return CheckResult.From(
            wrong.Count == 0,
            "Công thức không dùng tham chiếu ô.",
            $"Ô {ExcelLocate.Cells(wrong, 5)} chưa có công thức hoặc công thức còn tham chiếu ô.",
            "không có tham chiếu ô",
            wrong.Count == 0 ? "không có tham chiếu ô" : $"sai ở {ExcelLocate.Cells(wrong, 5)}");
    }
}

/// <summary>
/// Every cell in a range holds a formula that references the given cell, in absolute form
/// when that is required.
/// </summary>
[Check(ExamApp.Excel, "formula_refs_absolute")]
public sealed class FormulaRefsAbsoluteCheck : ExcelCheck<FormulaRefsAbsoluteParameters>
{
    protected override CheckResult Grade(
        ExcelWorkbook workbook, CheckContext context, FormulaRefsAbsoluteParameters parameters)
    {
        ExcelWorksheet sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        QualifiedRef.TryParse(parameters.Ref, out QualifiedRef target);
        // A target without a sheet name is taken to be on the checked sheet.
        string targetSheet = target.Sheet ?? sheet.Name;

        var wrong = parameters.ParsedRange.Cells()
            .Where(c =>
            {
                ExcelFormula? formula = sheet.Cell(c)?.Formula;
                // A cell passes only with a single-cell reference to the target's start cell on
                // the target sheet. A reference without a sheet name counts as the checked sheet.
                // When RequireDollar is set, the reference's row and column must both be absolute.
                // For target C1, "=A2*$C$1" passes, "=A2*C$1" fails only with RequireDollar, and
                // "=SUM(C1:C3)" fails because it is not a single cell.
                return formula is null
                    || !formula.References.Any(r =>
                        r.Range.IsSingleCell
                        && r.Range.Start == target.Range.Start
                        && ExcelWorkbook.SameSheetName(r.Sheet ?? sheet.Name, targetSheet)
                        && (!parameters.RequireDollar || (r.First.RowAbsolute && r.First.ColumnAbsolute)));
            })
            .ToList();

        // The result's expected value is the target text; its actual value is either the same text
        // or the list of failing cells.
        return CheckResult.From(
            wrong.Count == 0,
            $"Công thức tham chiếu cố định tới ô {parameters.Ref}.",
            $"Công thức ở {ExcelLocate.Cells(wrong, 5)} không tham chiếu tới ô {parameters.Ref}.",
            parameters.Ref,
            wrong.Count == 0 ? parameters.Ref : $"sai ở {ExcelLocate.Cells(wrong, 5)}");
    }
}
