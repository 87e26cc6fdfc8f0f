using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Parameters of the BookmarkAt check: a bookmark with a given name must be inside the paragraph.
/// </summary>
public sealed record BookmarkAtParameters : IValidatableParameters
{
    /// <summary>
    /// Validate never checks Name; only the paragraph locator can report errors.
    /// </summary>
    public required string Name { get; init; }

    public required ParagraphLocator Paragraph { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate() => Paragraph.Validate("paragraph");
}
