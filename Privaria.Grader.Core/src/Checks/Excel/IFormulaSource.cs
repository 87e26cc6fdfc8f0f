namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The cell and defined-name resolution the interpreter needs from the workbook.
/// </summary>
public interface IFormulaSource
{
	/// <summary>The cell's value.</summary>
	CellValue Value(string sheet, CellRef cell);

	/// <summary>
	/// Resolve a defined name to the range it denotes.
	/// </summary>
	bool TryResolveName(string name, string? sheet, out QualifiedRef? reference);
}
