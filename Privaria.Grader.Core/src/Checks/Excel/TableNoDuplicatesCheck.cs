using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Sau khi loại trùng, bảng vẫn còn đúng các dòng theo thứ tự ban đầu.</summary>
[Check(ExamApp.Excel, "table_no_duplicates")]
public sealed class TableNoDuplicatesCheck : ExcelCheck<TableNoDuplicatesParameters>
{
    /// <summary>
    /// Compares the graded table against the same table in the start file, keeping the first
    /// occurrence of each key value; the comparison is trimmed and case-insensitive.
    /// </summary>
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, TableNoDuplicatesParameters parameters)
    {
        var table = ExcelLocate.Table(workbook, parameters, out var sheet);
        var column = ExcelLocate.TableColumn(table, parameters.Column);
        var rows = TableRows.Read(sheet, table);

        ExcelWorkbook originalWorkbook = ExcelWorkbook.StartOf(context);
        var originalSheet = originalWorkbook.FindWorksheet(parameters.Sheet)
            ?? throw new CheckErrorException($"Tệp đề gốc không có trang tính '{parameters.Sheet}'.");
        // The original table is matched by its top-left cell, so the student's table must still
        // start where the exam file placed it.
        var startTable = originalSheet.Tables.FirstOrDefault(t => t.Ref.Start == table.Ref.Start)
            ?? throw new CheckErrorException("Không tìm thấy bảng tương ứng trong tệp đề gốc.");
        // The OrdinalIgnoreCase comparer matches the GroupBy below, so "abc " and "ABC" count as
        // one value both when building expected and when detecting leftovers.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // kỳ vọng là lần xuất hiện đầu tiên của mỗi giá trị, giữ nguyên thứ tự ban đầu
        var expected = TableRows.Read(originalSheet, startTable)
            .Where(r => seen.Add(r[ExcelLocate.TableColumn(startTable, parameters.Column)].Display.Trim()))
            .ToList();

        // còn trùng ở cột đã chọn thì không thể rơi vào đúng `expected`: `SameRows` báo phần thiếu/thừa.
        // Kiểm tra riêng chỉ để ghi một thông điệp rõ ràng thay vì chỉ số dòng lệch.
        var remaining = rows.GroupBy(r => r[column].Display.Trim(), StringComparer.OrdinalIgnoreCase).Count(g => g.Count() > 1);
        // The remaining count is the number of distinct duplicated values, not the number of extra
        // rows.
        if (remaining > 0)
            return CheckResult.Fail($"Cột '{parameters.Column}' vẫn còn {remaining} giá trị trùng.", $"{expected.Count} dòng", $"{rows.Count} dòng");
        // The order matters here because removing duplicates keeps the surviving rows in their
        // original positions.
        return CheckResult.From(TableRows.SameRows(expected, rows, ordered: true),
            $"Đã loại bỏ các dòng trùng '{parameters.Column}', còn {rows.Count} dòng.",
            $"Dữ liệu sau khi loại trùng chưa đúng: cần {expected.Count} dòng giữ lần xuất hiện đầu tiên, hiện có {rows.Count} dòng.",
            $"{expected.Count} dòng", $"{rows.Count} dòng");
    }
}
