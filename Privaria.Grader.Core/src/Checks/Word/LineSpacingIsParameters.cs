namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// The paragraph's effective line spacing or its rule.
/// </summary>
public sealed record LineSpacingIsParameters : IValidatableParameters
{
    /// <summary>Which paragraphs — a paragraph or range of paragraphs, in reading order.</summary>
    public ParagraphLocator? Paragraphs { get; init; }

    /// <summary>
    /// Whether paragraphs in the table of contents field count as body paragraphs.
    /// </summary>
    public bool IncludeTableOfContents { get; init; }

    /// <summary>An alternative to <see cref="Paragraphs"/>; at least 1.</summary>
    public int? Last { get; init; }

    /// <summary>The effective rule for every selected paragraph.</summary>
    public LineSpacingRule Rule { get; init; }

    /// <summary>The required numeric value, interpreted by <see cref="Rule"/>.</summary>
    public required double Value { get; init; }

    /// <summary>
    /// Every problem is yielded rather than stopping at the first, so one run lists them all.
    /// </summary>
    public IEnumerable<string> Validate()
    {
        // Giving neither passes these checks; only giving both is reported.
        if (Paragraphs is not null && Last is not null)
            yield return "give paragraphs or last, not both";

        // The pattern is false when Last is null, so leaving it out is fine; zero and negatives
        // fail.
        if (Last is < 1)
            yield return "last must be at least 1";

        // Zero is rejected as well as negatives, whatever the rule.
        if (Value <= 0)
            yield return "value must be positive";


        // locator may not exist
        foreach (string problem in Paragraphs?.Validate("paragraphs") ?? [])
            yield return problem;
    }
}
