namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the "does/doesn't show formulas" check.
/// Default Value is true.
/// </summary>
public sealed record ShowFormulasParameters
{
    /// <summary>Sheet to check.</summary>
    public required string Sheet { get; init; }
    
    /// <summary>True = show, false - doesn't show; default: show</summary>
    public bool Value { get; init; } = true;
}
