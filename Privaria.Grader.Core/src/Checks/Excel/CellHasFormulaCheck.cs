/*
 * Passes only when every cell of the parameter range on the named sheet has a formula; otherwise
 * it reports the cells that lack one.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

[Check(ExamApp.Excel, "cell_has_formula")]
public sealed class CellHasFormulaCheck : ExcelCheck<SheetRangeParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, SheetRangeParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // A cell absent from the sheet gives null, and null != true, so it counts as missing just
        // like a cell that has no formula.
        var missing = parameters.ParsedRange.Cells().Where(cell => sheet.Cell(cell)?.HasFormula != true).ToList();
        return CheckResult.From(
            missing.Count == 0,
            $"Các ô {parameters.Range} đều có công thức.",
            $"Ô {ExcelLocate.Cells(missing)} chưa có công thức.",
            "có công thức",
            missing.Count == 0 ? "có công thức" : $"thiếu ở {ExcelLocate.Cells(missing)}");
    }
}
