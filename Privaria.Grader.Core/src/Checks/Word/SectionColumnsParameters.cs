namespace Privaria.Grader.Core.Checks.Word;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

/// <summary>Parameters for <c>word.section-columns</c>: these paragraphs share a given column layout.</summary>
public sealed record SectionColumnsParameters : IValidatableParameters
{
    /// <summary>The locator that must resolve into exactly one section.</summary>
    public required ParagraphLocator Paragraphs { get; init; }

    /// <summary>The required number of columns.</summary>
    public required int Count { get; init; }

    /// <summary>An exact spacing to require, or <c>null</c> for any.</summary>
    public string? Spacing { get; init; }

    /// <summary>Whether a separator line is required; <c>null</c> accepts either.</summary>
    public bool? Separator { get; init; }

    /// <summary>Whether the section may hold nothing but these paragraphs (default <see langword="true" />).</summary>
    public bool Exclusive { get; init; } = true;

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // Every problem is collected rather than stopping at the first; Concat is lazy, so the
        // checks run only when the caller enumerates.
        IEnumerable<string> problems = Paragraphs.Validate("paragraphs")
            .Concat(WordLengths.Validate(Spacing, "spacing"));
        // A zero or negative count adds one message, after the locator and spacing problems.
        return problems.Concat(Count >= 1 ? [] : ["count must be at least 1"]);
    }
}
