using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Tên bảng - Excel.
///
/// Đổi tên một Table sẽ kéo theo mọi công thức vốn tham chiếu đến nó
/// (Excel tự làm điều này, không cần ta cập nhật tay).
/// </summary>
[Check(ExamApp.Excel, "table_name")]
public sealed class TableNameCheck : ExcelCheck<TableNameParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, TableNameParameters parameters)
    {
        // The out value is discarded because only the located table is needed here.
        var table = ExcelLocate.Table(workbook, parameters, out _);

        return CheckResult.From(
            TextMatcher.Matches(parameters.Name, table.DisplayName),
            $"Bảng đã được đặt tên '{parameters.Name}'.",
            $"Bảng đang có tên '{table.DisplayName}', chưa phải '{parameters.Name}'.",
            parameters.Name, table.DisplayName);
    }
}
