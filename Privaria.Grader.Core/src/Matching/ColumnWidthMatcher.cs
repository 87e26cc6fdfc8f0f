namespace Privaria.Grader.Core.Matching;

/// <summary>Column widths in characters, as Excel's Column Width dialog shows them.</summary>
public static class ColumnWidthMatcher
{
    /// <summary>
    /// About one pixel at the default font (one character is 7 pixels), so a width that an
    /// application rounds to whole pixels still matches.
    /// </summary>
    public const double DefaultTolerance = 0.15;
}
