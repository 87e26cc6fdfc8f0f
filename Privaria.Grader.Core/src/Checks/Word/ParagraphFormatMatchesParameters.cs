using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Parameters for checking that two paragraphs share the same formatting.</summary>
public sealed record ParagraphFormatMatchesParameters : IValidatableParameters
{
    /// <summary>The reference paragraph.</summary>
    public required ParagraphLocator Source { get; init; }

    /// <summary>The paragraph that should match it.</summary>
    public required ParagraphLocator Target { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate() => Source.Validate("source").Concat(Target.Validate("target"));
}
