using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Names the shapes whose stacking order is asserted. The first selector is the front of the stack.
/// </summary>
public sealed record ZOrderParameters
    : IValidatableParameters
{
    /// <summary>Which slide holds the shapes.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>Shapes front to back.</summary>
    public required IReadOnlyList<ShapeSelector> Shapes { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate()
    {
        // A stacking order needs at least two shapes to compare, so one or none is rejected.
        if (Shapes.Count < 2)
        {
            yield return "shapes needs at least two selectors, front first";
        }

        // Each selector's own problems follow, so one pass reports them all.
        foreach (string issue in Shapes.SelectMany(s => s.Validate()))
        {
            yield return issue;
        }
    }
}
