using System;
using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Parameters for checking the style applied to the run containing some text.</summary>
public sealed record RunStyleAppliedParameters : IValidatableParameters
{
    /// <summary>The text whose containing run to check.</summary>
    public string? Text { get; init; }

    /// <summary>The paragraph containing the text.</summary>
    public ParagraphLocator? Paragraph { get; init; }

    /// <summary>Or the table containing the text...</summary>
    public TableLocator? Table { get; init; }

    /// <summary>...at this row (1-based).</summary>
    public int? Row { get; init; }

    /// <summary>The required style (by name or style ID).</summary>
    public required string Style { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // Text and paragraph together count as one locator and table as the other, so giving both
        // kinds, or neither, yields this error.
        if ((Text != null || Paragraph != null ? 1 : 0) + (Table != null ? 1 : 0) != 1) yield return "give text and/or paragraph, or table with row";
        // Row is only checked with a table; zero or negative counts as missing.
        if (Table != null && (Row is null or < 1)) yield return "row (1-based) is needed with table";
        foreach (var e in Paragraph?.Validate("paragraph") ?? Array.Empty<string>()) yield return e;
    }
}
