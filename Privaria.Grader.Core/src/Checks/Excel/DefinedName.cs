/*
 * Holds a named entry with an optional sheet index and its text.
 */
namespace Privaria.Grader.Core.Checks.Excel;

public sealed record DefinedName(string Name, int? LocalSheetIndex, string Text)
{
    /// <summary>
    /// Matched without regard to case.
    /// </summary>
    public bool IsPrintArea => Name.Equals("_xlnm.Print_Area", StringComparison.OrdinalIgnoreCase);
}
