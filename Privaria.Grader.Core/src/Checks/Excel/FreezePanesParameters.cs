namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the "freeze panes are active on a given sheet" check.
/// </summary>
public sealed record FreezePanesParameters : IValidatableParameters
{
    /// <summary>Sheet name to check.</summary>
    public required string Sheet { get; init; }

    /// <summary>Number of rows to freeze.</summary>
    public int YSplit { get; init; }
    
    /// <summary>Number of columns to freeze.</summary>
    public int XSplit { get; init; }

    /// <summary>Report invalid split values.</summary>
    public IEnumerable<string> Validate()
    {
        // Negative counts are rejected, and so is zero for both, since nothing would be frozen;
        // ySplit 1 with xSplit 0 passes, freezing just the top row.
        if (YSplit < 0 || XSplit < 0 || YSplit + XSplit == 0)
            yield return "ySplit and xSplit are rows and columns to freeze; at least one must be positive";
    }
}
