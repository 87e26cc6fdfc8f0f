using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The filter check's parameters: <c>sheet</c>, <c>table</c>, the column, and the
/// criterion, which is <b>exactly one</b> of <c>equals</c> (a list of values) or
/// <c>beginsWith</c> (a prefix).</summary>
public sealed record TableFilterParameters : TableParameters, IValidatableParameters
{
    public required string Column { get; init; }

    /// <summary>Absent unless <c>equals</c> is given.</summary>
    [JsonPropertyName("equals")]
    public IReadOnlyList<string>? EqualsAny { get; init; }

    /// <summary>Absent unless <c>beginsWith</c> is given.</summary>
    public string? BeginsWith { get; init; }

    /// <summary>
    /// This is an iterator, so nothing is checked until the result is enumerated. No messages means
    /// the parameters hold.
    /// </summary>
    public IEnumerable<string> Validate()
    {
        // Equal null-ness means both criteria are missing or both are set, and either case is
        // rejected. An empty equals list still counts as given.
        if ((EqualsAny is null) == (BeginsWith is null))
            yield return "give exactly one of equals or beginsWith";
    }
}

/// <summary>One sort level: the column, its order, and for a custom order the list that ranks
/// its values.</summary>
public sealed record SortKey
{
    public required string Column { get; init; }

    /// <summary>
    /// Not required, so an omitted order leaves the enum's zero value.
    /// </summary>
    public SortOrder Order { get; init; }

    /// <summary>Only with <see cref="SortOrder.Custom"/>: the column's values, in rank order.</summary>
    public IReadOnlyList<string>? CustomList { get; init; }
}

/// <summary>The sorted-ranges check's parameters: <c>sheet</c>, <c>table</c>, and the sort keys
/// in significance order.</summary>
public sealed record TableSortedParameters : TableParameters, IValidatableParameters
{
    public required IReadOnlyList<SortKey> Keys { get; init; }

    public IEnumerable<string> Validate()
    {
        // Only an empty key list is rejected here. Custom lists are not checked against their
        // order.
        if (Keys.Count == 0) yield return "keys must list at least one sort level";
    }
}

/// <summary>The no-row-with-value check's parameters: <c>sheet</c>, <c>table</c>, and the
/// <c>value</c> that no data row may contain.</summary>
public sealed record TableRowRemovedParameters : TableParameters
{
    public required string Value { get; init; }
}

/// <summary>The no-duplicates check's parameters: <c>sheet</c>, <c>table</c>, and the column
/// whose value must occur at most once over the data rows.</summary>
public sealed record TableNoDuplicatesParameters : TableParameters
{
    public required string Column { get; init; }
}
