using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Checker "table_total_row": the total row is enabled and named columns carry a totals function.</summary>
public sealed record TableTotalRowParameters : TableParameters, IValidatableParameters
{
    /// <summary>Columns whose totals function is checked.</summary>
    public required IReadOnlyList<TotalColumn> Columns { get; init; }

    /// <summary>Reports why these parameters are unusable, or nothing when they are fine.</summary>
    /// <returns>One message per validation problem; empty when valid.</returns>
    public IEnumerable<string> Validate()
    {
        // Required only forces the list to be present, not filled; with no entries the checker
        // would have no column to inspect.
        if (Columns.Count == 0) yield return "columns must list at least one column";
    }
}
