/*
 * Grades four Excel table tasks on a submitted workbook: converting a table to a plain range,
 * filtering a table column, sorting a table, and removing a table row. Each check is registered
 * under an app and key, finds its sheet or table from the parameters, and returns the first
 * failure it meets or a pass, each with Vietnamese messages and expected/actual labels. After the
 * task-specific test, three of the checks compare against the starting workbook from the context.
 * This makes sure data was only converted, reordered or removed, and not edited. TableRows
 * supplies row snapshots, and CellsShiftedUpCheck.SameValue compares single cells.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Passes only when no table overlaps the range, the starting data is unchanged, and, if required,
/// the header row still carries formatting.
/// </summary>
[Check(ExamApp.Excel, "table_converted_to_range")]
public sealed class TableConvertedToRangeCheck : ExcelCheck<TableConvertedToRangeParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
        TableConvertedToRangeParameters parameters)
    {
        ExcelWorksheet sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        RangeRef range = parameters.ParsedRange;

        // Any intersection fails, not just an exact match, so a table that only partly covers the
        // range still counts as unconverted.
        ExcelTable? overlapping = sheet.Tables.FirstOrDefault(t => t.Ref.Intersects(range));
        if (overlapping != null)
        {
            return CheckResult.Fail($"Vùng {parameters.Range} vẫn là bảng '{overlapping.DisplayName}'.",
                "vùng ô thường", "bảng");
        }

        // The data belonged to the table, so it must not have moved or changed.
        ExcelWorksheet? start = ExcelWorkbook.StartOf(context).FindWorksheet(parameters.Sheet);
        // If the starting sheet cannot be found, start is null and the list is empty, so this step
        // passes. Only cells that were non-empty at the start are compared.
        List<CellRef> changed = start?.NonEmptyCells(range)
            .Where(c => !CellsShiftedUpCheck.SameValue(c.Value, sheet.Value(c.Ref)))
            .Select(c => c.Ref).ToList() ?? [];
        if (changed.Count > 0)
        {
            return CheckResult.Fail("Dữ liệu của bảng đã bị thay đổi ở " + ExcelLocate.Cells(changed, 5) + ".",
                "giữ nguyên dữ liệu", "dữ liệu bị đổi");
        }

        // Converting keeps the header formatting by default: it looks like a table.
        if (parameters.KeepFormatting)
        {
            // The header is the first row of the range across its full width; for B2:D10 it is
            // B2:D2.
            var header = new RangeRef(range.Start, new CellRef(range.Start.Row, range.End.Column));
            bool formatted = header.Cells().Any(c =>
            {
                // A missing cell or style falls back to format index 0.
                CellFormat format = workbook.Styles.CellFormat(sheet.Cell(c)?.StyleIndex ?? 0);
                // Fills 0 and 1 are the two default fills in SpreadsheetML, so only a fill above 1
                // counts as formatting, while any border or font above 0 counts. A single
                // formatted header cell is enough to pass.
                return format.FillId > 1 || format.BorderId > 0 || format.FontId > 0;
            });
            if (!formatted)
            {
                return CheckResult.Fail("Bảng đã chuyển thành vùng ô nhưng mất định dạng.",
                    "giữ định dạng", "mất định dạng");
            }
        }

        return CheckResult.Pass("Bảng đã chuyển thành vùng ô thường " + parameters.Range + ".",
            "vùng ô thường", "vùng ô thường");
    }
}

/// <summary>
/// Checks that the named table column carries a filter and that the hidden rows match what the
/// requested condition would hide.
/// </summary>
[Check(ExamApp.Excel, "table_filter")]
public sealed class TableFilterCheck : ExcelCheck<TableFilterParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
        TableFilterParameters parameters)
    {
        ExcelTable table = ExcelLocate.Table(workbook, parameters, out ExcelWorksheet sheet);
        int column = ExcelLocate.TableColumn(table, parameters.Column);

        // The filter lives on the table; filters saved from a range are counted too.
        XElement? filter = table.AutoFilter ?? sheet.AutoFilter;
        // colId is a zero-based offset from the filter's first column. That column is the table's
        // start for a table filter, or the start of the filter's ref for a sheet filter. For
        // example, a table starting at column C (3) with colId 1 maps to sheet column 4.
        XElement? filterColumn = filter?.Elements(Xl.Main + "filterColumn").FirstOrDefault(f =>
            Xl.Int(f.Attribute("colId")?.Value, -1) + (filter == table.AutoFilter ? table.Ref.Start.Column
                : FilterStartColumn(filter!)) == table.SheetColumn(column));
        if (filterColumn == null)
        {
            return CheckResult.Fail("Cột '" + parameters.Column + "' của bảng chưa được lọc.", "đã lọc", "chưa lọc");
        }

        // Hiding rows emits nothing to compare against: read the autoFilter criteria
        // and check the rows that pass equal the rows that stay visible.
        TextMatchOptions options = TextMatchOptions.Default with { IgnoreCase = true };
        IReadOnlySet<int> hidden = sheet.HiddenRows;
        var mismatched = new List<CellRef>();
        for (int row = table.DataRange.Start.Row; row <= table.DataRange.End.Row; row++)
        {
            var cell = new CellRef(row, table.SheetColumn(column));
            string value = sheet.Value(cell).Display;
            // BeginsWith takes priority over EqualsAny, and both match case-insensitively.
            bool passes = parameters.BeginsWith != null
                ? TextMatcher.StartsWith(value, parameters.BeginsWith, options)
                : parameters.EqualsAny.Any(v => TextMatcher.Matches(v, value, options));
            // A passing row must be visible and a failing row hidden, so equal flags mean the row
            // is wrong; for example, passes true and hidden true is a mismatch.
            if (passes == hidden.Contains(row))
            {
                mismatched.Add(cell);
            }
        }

        string condition = parameters.BeginsWith != null
            ? "bắt đầu bằng \"" + parameters.BeginsWith + "\""
            : "bằng " + string.Join(", ", parameters.EqualsAny.Select(v => "\"" + v + "\""));
        return CheckResult.From(mismatched.Count == 0,
            $"Bảng chỉ hiện các dòng có '{parameters.Column}' {condition}.",
            "Kết quả lọc chưa đúng: các dòng hiện hoặc ẩn sai ở " + ExcelLocate.Cells(mismatched, 5) + ".",
            expected: condition, actual: mismatched.Count == 0 ? condition : "sai ở " + ExcelLocate.Cells(mismatched, 5));
    }

    /// <summary>
    /// Falls back to column 1 when the filter has no parseable ref.
    /// </summary>
    private static int FilterStartColumn(XElement filter)
    {
        return RangeRef.TryParse(filter.Attribute("ref")?.Value, out RangeRef range) ? range.Start.Column : 1;
    }
}

[Check(ExamApp.Excel, "table_sorted")]
public sealed class TableSortedCheck : ExcelCheck<TableSortedParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
        TableSortedParameters parameters)
    {
        ExcelTable table = ExcelLocate.Table(workbook, parameters, out ExcelWorksheet sheet);
        // Each key is paired with its column index within the row arrays, so row values can be
        // indexed directly.
        List<(SortKey Key, int Column)> keys = parameters.Keys
            .Select(k => (k, Column: ExcelLocate.TableColumn(table, k.Column))).ToList();
        List<CellValue[]> rows = TableRows.Read(sheet, table);

        // Each row is compared with the one above it, one key at a time in priority order. A
        // negative result means this pair is already correctly ordered, so later keys are skipped.
        for (int i = 1; i < rows.Count; i++)
        {
            foreach ((SortKey key, int column) in keys)
            {
                int order = Compare(rows[i - 1][column], rows[i][column], key);
                if (order < 0) break;
                if (order > 0)
                {
                    return CheckResult.Fail(
                        $"Dữ liệu chưa được sắp xếp đúng: dòng {table.DataRange.Start.Row + i} " +
                        $"('{rows[i][column].Display}') đứng sau '{rows[i - 1][column].Display}'.",
                        Describe(parameters.Keys), "chưa đúng thứ tự");
                }
                // A tie on this key: the next key decides the order.
            }
        }

        // Sorting moves whole rows; the rows must be unchanged, only reordered.
        if (context.StartPath != null)
        {
            ExcelWorksheet? start = ExcelWorkbook.StartOf(context).FindWorksheet(parameters.Sheet);
            // The starting table is identified by having the same top-left cell.
            ExcelTable? startTable = start?.Tables.FirstOrDefault(t => t.Ref.Start == table.Ref.Start);
            // The rows are compared unordered, so reordering passes but any edited value fails.
            // This step is skipped when the starting sheet or table is not found.
            if (start != null && startTable != null &&
                !TableRows.SameRows(TableRows.Read(start, startTable), rows, ordered: false))
            {
                return CheckResult.Fail("Thứ tự đúng nhưng dữ liệu các dòng đã bị thay đổi " +
                    "(cần sắp xếp cả dòng, không sửa dữ liệu).",
                    Describe(parameters.Keys), "dữ liệu bị đổi");
            }
        }

        return CheckResult.Pass("Dữ liệu đã được sắp xếp theo " + Describe(parameters.Keys) + ".",
            Describe(parameters.Keys), Describe(parameters.Keys));
    }

    private static string Describe(IEnumerable<SortKey> keys)
    {
        // Keys are joined in priority order with ", rồi ", each showing its custom list or its
        // direction.
        return string.Join(", rồi ", keys.Select(k =>
        {
            if (k.CustomList != null)
            {
                return $"{k.Column} ({string.Join(", ", k.CustomList)} trước)";
            }
            return $"{k.Column} ({(k.Order == SortOrder.Ascending ? "tăng dần" : "giảm dần")})";
        }));
    }

    internal static int Compare(CellValue a, CellValue b, SortKey key)
    {
        if (a.IsEmpty || b.IsEmpty)
        {
            // Empty cells sort after non-empty ones, and two empties tie. This returns before the
            // descending negation, so empties stay last in both directions.
            return a.IsEmpty == b.IsEmpty ? 0 : (a.IsEmpty ? 1 : -1);
        }

        // Order of a Custom List: the listed values come first, in list order.
        IReadOnlyList<string>? list = key.CustomList;
        // The rank is the index of the first list item that matches after trimming and ignoring
        // case; an unlisted value gets list.Count, placing it after every listed one.
        int Rank(CellValue v)
        {
            int index = new List<string>(list!).FindIndex(item =>
                string.Equals(item.Trim(), v.Display.Trim(), StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : list!.Count;
        }
        if (list != null)
        {
            int position = Rank(a).CompareTo(Rank(b));
            // Different ranks decide the order. Equal ranks on a listed value mean the same item,
            // so they tie. Two unlisted values (both ranked Count) fall through to the natural
            // comparison. With the list [High, Low], "Low" vs "High" gives 1 vs 0, which is 1;
            // "Mid" vs "Other" falls through.
            if (position != 0 || Rank(a) < list.Count)
            {
                return position;
            }
        }

        int natural = FormulaEvaluator.CompareValues(a, b);
        // Descending negates the result only without a custom list, so unlisted values after a
        // custom list compare ascending.
        return key.Order == SortOrder.Descending && key.CustomList == null ? -natural : natural;
    }
}

[Check(ExamApp.Excel, "table_row_removed")]
public sealed class TableRowRemovedCheck : ExcelCheck<TableRowRemovedParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
        TableRowRemovedParameters parameters)
    {
        ExcelTable table = ExcelLocate.Table(workbook, parameters, out ExcelWorksheet sheet);
        List<CellValue[]> rows = TableRows.Read(sheet, table);
        // Any cell in any remaining row that matches the value means the row is still there.
        if (rows.Any(r => r.Any(v => TextMatcher.Matches(parameters.Value, v.Display))))
        {
            return CheckResult.Fail("Bảng vẫn còn dòng chứa \"" + parameters.Value + "\".",
                "đã xóa dòng", "còn dòng");
        }

        // Only the targeted row goes: other rows, and everything outside the table
        // (which Excel never pulls up on row removal), must stay.
        ExcelWorksheet start = ExcelWorkbook.StartOf(context).FindWorksheet(parameters.Sheet)
            ?? throw new CheckErrorException("Tệp đề gốc không có trang tính '" + parameters.Sheet + "'.");
        // A missing starting sheet or table raises CheckErrorException instead of failing the
        // submission.
        ExcelTable startTable = start.Tables.FirstOrDefault(t => t.Ref.Start == table.Ref.Start)
            ?? throw new CheckErrorException("Không tìm thấy bảng tương ứng trong tệp đề gốc.");
        // The expected rows are the starting rows minus every row that contains the value,
        // compared unordered with the current rows.
        var otherRows = TableRows.Read(start, startTable)
            .Where(r => !r.Any(v => TextMatcher.Matches(parameters.Value, v.Display))).ToList();
        if (!TableRows.SameRows(otherRows, rows, ordered: false))
        {
            return CheckResult.Fail("Các dòng khác của bảng đã bị thay đổi; chỉ xóa đúng dòng yêu cầu.",
                "chỉ xóa một dòng", "dữ liệu khác bị đổi");
        }

        // Cells at or below the table's top row but outside its columns must keep their values at
        // the same address. For table B3:D9, a value in F5 must still be in F5.
        List<CellRef> moved = start.NonEmptyCells()
            .Where(c => c.Ref.Row >= startTable.Ref.Start.Row &&
                        (c.Ref.Column < startTable.Ref.Start.Column || c.Ref.Column > startTable.Ref.End.Column))
            .Where(c => !CellsShiftedUpCheck.SameValue(c.Value, sheet.Value(c.Ref)))
            .Select(c => c.Ref).ToList();
        return CheckResult.From(moved.Count == 0,
            "Đã xóa dòng \"" + parameters.Value + "\" khỏi bảng mà không đổi nội dung ngoài bảng.",
            "Nội dung ngoài bảng đã bị dịch chuyển (" + ExcelLocate.Cells(moved, 5) +
            "); chỉ xóa dòng trong bảng.",
            expected: "ngoài bảng giữ nguyên",
            actual: moved.Count == 0 ? "ngoài bảng giữ nguyên" : "ngoài bảng bị đổi");
    }
}
