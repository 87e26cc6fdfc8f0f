namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The typed kind of an Excel cell value.</summary>
public enum CellValueKind
{
	/// <summary>
	/// Blank is kept apart from Text so an empty cell is not treated the same as a text value.
	/// </summary>
	Blank,
	Number,
	Text,
	Bool,
	Error,
}
