using System.IO.Compression;

namespace Privaria.Grader.Core.Checks.Excel;

public sealed record ExcelTableColumn(string Name, string TotalsRowFunction, string CalculatedColumnFormula);

public sealed record SheetEntry(string Name, int Index, string PartName, bool IsChartsheet, string State)
{
    /// <summary>
    /// An empty State counts as visible; any other value means hidden.
    /// </summary>
    public bool IsVisible => State is "" or "visible";

}
