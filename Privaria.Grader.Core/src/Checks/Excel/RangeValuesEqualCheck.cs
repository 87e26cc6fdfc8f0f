using System.Linq;
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Checks that every cell in a rectangular range contains the expected value from a
/// row-major matrix (tương ứng ma trận ở bài giao trùng). Parameters: <c>sheet</c>,
/// <c>range</c>, <c>values</c> (row-major list of rows), <c>tolerance</c>, and the
/// shared case-sensitivity / whitespace options.
/// </summary>
[Check(ExamApp.Excel, "range_values_equal")]
public sealed class RangeValuesEqualCheck : ExcelCheck<RangeValuesEqualParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, RangeValuesEqualParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var range = RangeRef.Parse(parameters.Range);

        // Expand the matrix once, row-major; cells and expected values stay aligned by
        // index through the comparison.
        var cells = range.Cells().ToList();
        // Each expected entry is paired with the cell at the same index, so the flattened matrix
        // must list values in the same row-major order that Cells() yields them.
        var expected = RangeValuesEqualParameters.Flatten(parameters.Values).Select(CellValueEqualsCheck.FromJson).ToList();

        // Every wrong cell is collected rather than stopping at the first, so the failure message
        // can name them all while showing values only for the first.
        var mismatches = cells
            .Select((cell, i) => (Cell: cell, Expected: expected[i], Actual: sheet.Value(cell)))
            .Where(x => !CellValueEqualsCheck.ValuesMatch(x.Expected, x.Actual, parameters.Tolerance, parameters))
            .ToList();

        if (mismatches.Count == 0)
        {
            return CheckResult.Pass($"Nội dung vùng {parameters.Range} đúng.");
        }

        var first = mismatches[0];
        // The first mismatch follows range order, so for a given answer the same cell is always
        // reported.
        return CheckResult.Fail(
            $"Nội dung chưa đúng ở {ExcelLocate.Cells(mismatches.Select(m => m.Cell).ToList(), 5)}: ô {first.Cell} là \"{first.Actual.Display}\", cần \"{first.Expected.Display}\".",
            expected: first.Expected.Display,
            actual: first.Actual.Display);
    }
}
