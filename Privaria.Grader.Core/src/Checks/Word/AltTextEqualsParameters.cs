using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// A drawing's alternative text matches the expected text.
/// </summary>
public sealed record AltTextEqualsParameters : TextMatchOptions
{
    /// <summary>Which drawing.</summary>
    public required DrawingLocator Target { get; init; }

    /// <summary>The expected text.</summary>
    public required string Text { get; init; }
}
