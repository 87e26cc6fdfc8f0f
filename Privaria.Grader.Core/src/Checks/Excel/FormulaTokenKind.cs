namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// One lexical element of an Excel formula.
/// </summary>
public enum FormulaTokenKind
{
	/// <summary>
	/// Whitespace is its own kind, so the token sequence keeps the spacing found in the source
	/// formula.
	/// </summary>
	Number,
	Text,
	Bool,
	ErrorLiteral,
	Reference,
	StructuredReference,
	Function,
	Name,
	Operator,
	OpenParen,
	CloseParen,
	Comma,
	Whitespace,
	Unknown,
}
