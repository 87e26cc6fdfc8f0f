/*
 * Settings for checking that several shapes on one slide line up along an edge. Validate yields
 * its messages lazily.
 */
namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record ShapesAlignedParameters : IValidatableParameters
{
    public required SlideSelector Slide { get; init; }

    public required IReadOnlyList<ShapeSelector> Shapes { get; init; }

    public required Edge Edge { get; init; }

    public bool KeepOtherAxis { get; init; }

    public Length? Tolerance { get; init; }

    public IEnumerable<string> Validate()
    {
        // An empty list yields only this message, since there are no selectors to check below.
        if (Shapes.Count < 2)
        {
            yield return "shapes needs at least two selectors";
        }

        foreach (var error in Shapes.SelectMany(static selector => selector.Validate()))
        {
            yield return error;
        }
    }
}
