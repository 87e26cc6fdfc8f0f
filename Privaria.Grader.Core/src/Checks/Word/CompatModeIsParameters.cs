namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Check CompatModeIs.
/// </summary>
public sealed record CompatModeIsParameters
{
    /// <summary>
    /// The expected compatibility mode.
    /// </summary>
    public int Mode { get; init; } = 15;
}
