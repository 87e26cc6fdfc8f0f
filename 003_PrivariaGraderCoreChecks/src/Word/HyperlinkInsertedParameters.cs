using System;
using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Where the hyperlink should be relative to the anchor text.
/// </summary>
public enum LinkPosition
{
    /// <summary>Anywhere inside the paragraph.</summary>
    InParagraph,
    /// <summary>Entirely inside the anchor text.</summary>
    OnText,
    /// <summary>Right next to (before) the anchor text.</summary>
    Next,
    /// <summary>Part of the anchor text.</summary>
    PartOf
}

/// <summary>
/// Parameters of the HyperlinkInserted subblock: a hyperlink with a given address must be in the paragraph.
/// </summary>
public sealed record HyperlinkInsertedParameters : IValidatableParameters
{
    /// <summary>
    /// Validate checks neither Url nor Position; only a given Paragraph can report errors, and
    /// without one the list is empty. Unset Position is InParagraph, the first member.
    /// </summary>
    public required string Url { get; init; }

    /// <summary>The paragraph is optional.</summary>
    public ParagraphLocator? Paragraph { get; init; }

    /// <summary>Position is also optional.</summary>
    public LinkPosition Position { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate() => Paragraph?.Validate("paragraph") ?? Array.Empty<string>();
}
