using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Unlike the text records, Table is not required, so an initializer may omit it and leave its
/// default value.
/// </summary>
public sealed record TableHeaderRowParameters
{
    /// <summary>Identifies the target table.</summary>
    public TableLocator Table { get; init; }
}

/// <summary>
/// A null ExpectedCount means no count is expected.
/// </summary>
public sealed record TextReplacedAllParameters
{
    /// <summary>The text that must not remain in the document after the replacement.</summary>
    public required string Old { get; init; }

    /// <summary>The text that must remain in the document after the replacement.</summary>
    public required string New { get; init; }

    /// <summary>Whether the search is case-sensitive.</summary>
    public bool MatchCase { get; init; }

    /// <summary>Whether only whole words match.</summary>
    public bool WholeWord { get; init; }

    /// <summary>The expected number of replaced occurrences, if any.</summary>
    public int? ExpectedCount { get; init; }
}

public sealed record TextAbsentParameters
{
    /// <summary>The text that must not appear in the document body.</summary>
    public required string Text { get; init; }

    /// <summary>Whether the search preserves casing distinctions.</summary>
    public bool MatchCase { get; init; }

    /// <summary>Rejects occurrences surrounded by text characters, so "cat" does not match "concatenate".</summary>
    public bool WholeWord { get; init; }

    /// <summary>
    /// Defaults to true, so an initializer that omits it leaves the check on; it must be set to
    /// false explicitly to disable it.
    /// </summary>
    public bool CheckSurroundingText { get; init; } = true;
}
