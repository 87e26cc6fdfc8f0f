using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Tùy chọn kiểu bảng - Excel.
///
/// Bật/tắt một đặc điểm hiển thị của bảng (dải dòng, dòng đầu, dòng tổng...).
/// Khác chọn kiểu - đó là một lựa chọn duy nhất trong thư viện có sẵn; đây là
/// các công tắc rời nằm cạnh kiểu.
/// </summary>
[Check(ExamApp.Excel, "table_style_option")]
public sealed class TableStyleOptionCheck : ExcelCheck<TableStyleOptionParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, TableStyleOptionParameters parameters)
    {
        var table = ExcelLocate.Table(workbook, parameters, out _);
        var info = table.StyleInfo;

        // Stripe and column flags fall back to off when the attribute or the style element is
        // missing. Header and total rows are read from the row counts instead. Any other option
        // means the filter button, which counts as on whenever an AutoFilter exists.
        bool actual = parameters.Option switch
        {
            TableStyleOption.RowStripes => Xl.IsTrue(info?.Attribute("showRowStripes")?.Value, defaultWhenMissing: false),
            TableStyleOption.ColumnStripes => Xl.IsTrue(info?.Attribute("showColumnStripes")?.Value, defaultWhenMissing: false),
            TableStyleOption.FirstColumn => Xl.IsTrue(info?.Attribute("showFirstColumn")?.Value, defaultWhenMissing: false),
            TableStyleOption.LastColumn => Xl.IsTrue(info?.Attribute("showLastColumn")?.Value, defaultWhenMissing: false),
            TableStyleOption.HeaderRow => table.HeaderRowCount > 0,
            TableStyleOption.TotalRow => table.TotalsRowCount > 0,
            _ => table.AutoFilter is not null
        };

        string Describe(bool on) => on ? "bật" : "tắt";
        return CheckResult.From(actual == parameters.Value,
            "Tùy chọn kiểu bảng đúng yêu cầu.",
            $"Tùy chọn kiểu bảng của '{table.DisplayName}' đang {Describe(actual)}, cần {Describe(parameters.Value)}.",
            Describe(parameters.Value), Describe(actual));
    }
}
