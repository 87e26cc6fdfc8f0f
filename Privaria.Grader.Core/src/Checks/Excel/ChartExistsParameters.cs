using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>chart_exists</c> check.
/// </summary>
public sealed record ChartExistsParameters : IValidatableParameters
{
    /// <summary>
    /// The worksheet that must carry the chart.
    /// </summary>
    public required string Sheet { get; init; }

    /// <summary>
    /// The broad kind: <c>bar</c>, <c>column</c>, <c>line</c>, <c>area</c>, <c>pie</c>, <c>doughnut</c>, <c>scatter</c>, <c>radar</c>, <c>stock</c>, <c>surface</c>, <c>bubble</c> or a generic <c>2d</c>/<c>3d</c>.
    /// </summary>
    public required string Kind { get; init; }

    /// <summary>
    /// Whether the chart is 3D.
    /// </summary>
    public bool? ThreeD { get; init; }

    /// <summary>
    /// The grouping: <c>clustered</c>, <c>stacked</c>, <c>percentStacked</c>, <c>standard</c> or <c>filled</c>.
    /// </summary>
    public string? Grouping { get; init; }

    /// <summary>
    /// The range the series values come from, such as <c>Values!B2:B4</c>.
    /// </summary>
    public string? Values { get; init; }

    /// <summary>
    /// The range the category axis comes from.
    /// </summary>
    public string? Categories { get; init; }

    /// <summary>
    /// Which side of <see cref="Of"/> the chart must be on.
    /// </summary>
    public ChartPlacement? Placement { get; init; }

    /// <summary>
    /// The range the chart must be placed next to.
    /// </summary>
    public string? Of { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // A null reference means that setting is not checked and is skipped. Each bad reference
        // gets its own message, so all of them are reported at once rather than only the first.
        foreach (var (name, reference) in new[]
        {
            ("values", Values),
            ("categories", Categories),
            ("of", Of),
        })
        {
            if (reference is not null && !QualifiedRef.TryParse(reference, out _))
            {
                yield return $"{name} '{reference}' is not a range";
            }
        }

        // Either Of or Values is enough for placement, so Values alone can serve as what the chart
        // sits next to; only a placement with neither is rejected.
        if (Placement.HasValue && Of is null && Values is null)
        {
            yield return "placement needs of or values to know what the chart is placed next to";
        }
    }
}
