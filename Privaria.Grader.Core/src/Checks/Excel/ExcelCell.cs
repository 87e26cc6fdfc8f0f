/*
 * Pairs a cell reference with its value, style index and optional formula.
 */
namespace Privaria.Grader.Core.Checks.Excel;

public sealed record ExcelCell(
    CellRef Ref,
    CellValue Value,
    int StyleIndex,
    ExcelFormula? Formula)
{
    /// <summary>
    /// True whenever a formula object is attached, whatever its content.
    /// </summary>
    public bool HasFormula => Formula != null;
}
