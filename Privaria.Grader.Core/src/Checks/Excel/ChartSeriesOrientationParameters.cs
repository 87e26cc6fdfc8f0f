using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>chart_series_orientation</c> check.
/// </summary>
public sealed record ChartSeriesOrientationParameters : ChartParameters
{
    /// <summary>
    /// The expected series names.
    /// </summary>
    public required IReadOnlyList<string> Series { get; init; }

    /// <inheritdoc />
    public override IEnumerable<string> Validate() => base.Validate().Concat(
        Series.Count != 0
            ? []
            : new[] { "series must list the expected series names" });
}
