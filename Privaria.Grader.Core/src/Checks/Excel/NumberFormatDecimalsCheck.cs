using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Each cell has a number format that displays a fixed number of decimal places. Reads the format code
/// the cell actually uses — a preset (0.00) or a custom code (#,##0.00, 0.00_);[Red](0.00)) — rather
/// than whatever button the student pressed.
/// </summary>
[Check(ExamApp.Excel, "number_format_decimals")]
public sealed class NumberFormatDecimalsCheck : ExcelCheck<NumberFormatDecimalsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, NumberFormatDecimalsParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var styles = workbook.Styles;

        var failing = new List<(CellRef Cell, string Format)>();
        foreach (var cell in parameters.ParsedRange.Cells())
        {
            // A cell absent from the sheet grades as style index 0, the workbook's default format,
            // so empty cells are still checked against the requested decimals.
            var style = styles.CellFormat(sheet.Cell(cell)?.StyleIndex ?? 0);
            var format = styles.NumberFormatCode(style.NumFmtId);
            // Every mismatching cell is collected so the failure message can list them all; the
            // format shown is the first one's.
            if (ExcelStyles.DecimalPlaces(format) != parameters.Decimals)
                failing.Add((cell, format));
        }

        // An empty range passes, since nothing is added to the failing list.
        return CheckResult.From(
            failing.Count == 0,
            $"Các ô {parameters.Range} hiển thị {parameters.Decimals} chữ số thập phân.",
            $"Ô {ExcelLocate.Cells(failing.Select(w => w.Cell).ToList())} chưa hiển thị {parameters.Decimals} chữ số thập phân (định dạng \"{failing.FirstOrDefault().Format}\").",
            expected: $"{parameters.Decimals} chữ số thập phân",
            actual: failing.Count == 0 ? $"{parameters.Decimals} chữ số thập phân" : failing[0].Format);
    }
}
