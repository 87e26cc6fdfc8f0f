using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Kiểu một bảng - Excel.
///
/// Một bảng dùng đúng một kiểu trong thư viện có sẵn (TableStyleMedium6,
/// TableStyleLight9, ...). Bảng tạo mới mặc định TableStyleMedium2.
/// </summary>
[Check(ExamApp.Excel, "table_style_is")]
public sealed class TableStyleIsCheck : ExcelCheck<TableStyleIsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, TableStyleIsParameters parameters)
    {
        var table = ExcelLocate.Table(workbook, parameters, out _);
        // With no style element or name, the value is "", shown as "None", and it can only match a
        // requested style that normalises to empty.
        var actual = table.StyleInfo?.Attribute("name")?.Value ?? "";

        // Khoảng trắng hay chữ hoa/thường khác biệt trong file không nên
        // là lý do trừ điểm.
        var right = Normalize(actual) == Normalize(parameters.Style);

        var description = $"Bảng dùng kiểu {parameters.Style}.";
        return CheckResult.From(right, description,
            $"Bảng đang dùng kiểu '{(actual.Length == 0 ? "None" : actual)}', chưa phải {parameters.Style}.",
            parameters.Style, actual);
    }

    internal static string Normalize(string style)
    {
        // Lấy phần sau dấu phẩy cuối, bỏ khoảng trắng, không phân biệt hoa thường.
        var index = style.LastIndexOf(',');
        // Only the text after the last comma is kept, so "x, TableStyleLight9" and
        // "TableStyleLight9" compare equal. With no comma, the whole string is used.
        if (index >= 0) style = style[(index + 1)..];

        // All whitespace is removed, not just the ends, and lowercasing is culture-invariant, so
        // "Table Style Medium2" becomes "tablestylemedium2".
        return new string(style.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
    }
}
