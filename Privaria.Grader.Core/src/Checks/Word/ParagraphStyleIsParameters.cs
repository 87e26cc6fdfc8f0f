using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Parameters for checking the style applied to a whole paragraph.</summary>
public sealed record ParagraphStyleIsParameters : IValidatableParameters
{
    /// <summary>The paragraph to check (text and/or document index).</summary>
    public required ParagraphLocator Paragraph { get; init; }

    /// <summary>The required style (by name or style ID).</summary>
    public required string Style { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate() => Paragraph.Validate("paragraph");
}
