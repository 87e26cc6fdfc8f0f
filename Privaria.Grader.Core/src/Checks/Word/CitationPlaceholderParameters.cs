/*
 * Carries the tag, paragraph locator and link position for the citation placeholder check.
 */
namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Parameters for the citation placeholder check.
/// </summary>
public sealed record CitationPlaceholderParameters : IValidatableParameters
{
    public required string Tag { get; init; }
    public required ParagraphLocator Paragraph { get; init; }
    public LinkPosition Position { get; init; } = LinkPosition.End;

    /// <summary>
    /// Only the paragraph locator is validated; Tag and Position are not checked.
    /// </summary>
    public IEnumerable<string> Validate() => Paragraph.Validate("paragraph");
}
