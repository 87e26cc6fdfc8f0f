/*
 * Grades an Excel table's total row and reads table data as row arrays for comparison. For each
 * expected column, Grade compares the totals-row function name. For mappable functions, it then
 * evaluates the matching formula over the column's data cells and compares the result with the
 * table's last row. TableRows is also used by the no-duplicates check.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Bảng có dòng tổng, đúng hàm và đúng kết quả trên dữ liệu.</summary>
[Check(ExamApp.Excel, "table_total_row")]
public sealed class TableTotalRowCheck : ExcelCheck<TableTotalRowParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, TableTotalRowParameters parameters)
    {
        var table = ExcelLocate.Table(workbook, parameters, out var sheet);
        // Only once a totals row exists is table.Ref.End.Row treated as that row.
        if (table.TotalsRowCount == 0) return CheckResult.Fail($"Bảng '{table.DisplayName}' chưa có dòng tổng (Total Row).", "có dòng tổng", "chưa có");
        int totalRow = table.Ref.End.Row;
        RangeRef data = table.DataRange;
        IFormulaSource source = ExcelLocate.FormulaSource(workbook);
        foreach (var expectation in parameters.Columns)
        {
            int tableColumn = ExcelLocate.TableColumn(table, expectation.Column);
            string? actualFunction = table.Columns[tableColumn].TotalsRowFunction;
            // A column without a totals function compares as "none".
            if (!(actualFunction ?? "none").Equals(expectation.Function, StringComparison.OrdinalIgnoreCase))
                return CheckResult.Fail($"Dòng tổng của cột '{expectation.Column}' đang là '{actualFunction ?? "none"}', cần '{expectation.Function}'.", expectation.Function, actualFunction ?? "none");

            int sheetColumn = table.SheetColumn(tableColumn);
            // "count" maps to COUNTA (non-empty cells) and "countnums" maps to COUNT (numbers
            // only).
            string? functionName = expectation.Function.ToLowerInvariant() switch
            {
                "sum" => "SUM", "average" => "AVERAGE", "min" => "MIN", "max" => "MAX", "count" => "COUNTA", "countnums" => "COUNT", _ => null,
            };
            // Unmapped functions pass after the name check alone.
            if (functionName is null) continue;
            var range = new RangeRef(new CellRef(data.Start.Row, sheetColumn), new CellRef(data.End.Row, sheetColumn));
            // For example, "sum" with data rows 2 to 10 builds a SUM over that column's cells in
            // rows 2 to 10.
            CellValue expected = FormulaEvaluator.Evaluate(ExcelFormula.Parse($"{functionName}({range})"), source, sheet.Name);
            CellValue actual = sheet.Value(new CellRef(totalRow, sheetColumn));
            // A tolerance of 0.0 requires an exact match.
            if (!CellValueEqualsCheck.ValuesMatch(expected, actual, 0.0, TextMatchOptions.Default))
                return CheckResult.Fail($"Ô tổng của cột '{expectation.Column}' là {actual.Display}, cần {expected.Display}.", expected.Display, actual.Display);
        }
        return CheckResult.Pass($"Bảng có dòng tổng đúng cho {string.Join(", ", parameters.Columns.Select(c => c.Column))}.");
    }
}

/// <summary>Đọc dữ liệu bảng dưới dạng danh sách dòng để so sánh trước/sau lọc, sắp xếp.</summary>
internal static class TableRows
{
    public static List<CellValue[]> Read(ExcelWorksheet sheet, ExcelTable table)
    {
        RangeRef data = table.DataRange;
        var rows = new List<CellValue[]>();
        for (int row = data.Start.Row; row <= data.End.Row; row++)
        {
            // Array index 0 is the table's first column, so table column indexes address cells
            // directly.
            rows.Add([.. Enumerable.Range(data.Start.Column, data.Columns).Select(column => sheet.Value(new CellRef(row, column)))]);
        }
        return rows;
    }

    /// <summary>So hai danh sách dòng; nếu `ordered` không bật thì so không phân biệt thứ tự (dùng cho bộ phép lọc/sắp xếp).</summary>
    public static bool SameRows(List<CellValue[]> expected, List<CellValue[]> actual, bool ordered = false)
    {
        // Cells are joined with a unit separator. Numbers use round-trip invariant formatting, so
        // equal doubles give equal text, and empty cells become "".
        static string Key(CellValue[] row) => string.Join('\x1F', row.Select(v => v.IsEmpty ? "" : v.Kind == CellValueKind.Number ? v.Number.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : v.Display));
        if (expected.Count != actual.Count) return false;
        var e = expected.Select(Key).ToList();
        var a = actual.Select(Key).ToList();
        // Sorting ignores row order, but duplicate rows must still occur equally often.
        if (!ordered) { e.Sort(StringComparer.Ordinal); a.Sort(StringComparer.Ordinal); }
        return e.SequenceEqual(a, StringComparer.Ordinal);
    }
}
