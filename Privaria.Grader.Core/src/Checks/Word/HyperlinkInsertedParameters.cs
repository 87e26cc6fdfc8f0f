using System;
using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Parameters of the HyperlinkInserted check: a hyperlink with a given address must be in the paragraph.
/// </summary>
public sealed record HyperlinkInsertedParameters : IValidatableParameters
{
    /// <summary>
    /// Validate checks neither Url nor Position; only a given Paragraph can report errors, and
    /// without one the list is empty. Unset Position is Anywhere, the first member.
    /// </summary>
    public required string Url { get; init; }

    /// <summary>The paragraph is optional.</summary>
    public ParagraphLocator? Paragraph { get; init; }

    /// <summary>Position is also optional.</summary>
    public LinkPosition Position { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate() => Paragraph?.Validate("paragraph") ?? Array.Empty<string>();
}
