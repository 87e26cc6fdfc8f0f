namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Thrown when a formula uses syntax the evaluator does not model.
/// </summary>
public sealed class FormulaNotSupportedException(string message) : Exception(message);
