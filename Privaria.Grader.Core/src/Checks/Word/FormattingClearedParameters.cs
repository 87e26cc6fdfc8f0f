namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// The paragraph's direct formatting, none — the style alone decides how it looks.
/// </summary>
public sealed record FormattingClearedParameters : IValidatableParameters
{
    /// <summary>Which paragraph.</summary>
    public required ParagraphLocator Paragraph { get; init; }

    /// <summary>
    /// Only the locator's own problems are reported, labelled "paragraph"; this record adds no
    /// rules.
    /// </summary>
    public IEnumerable<string> Validate() => Paragraph.Validate("paragraph");
}
