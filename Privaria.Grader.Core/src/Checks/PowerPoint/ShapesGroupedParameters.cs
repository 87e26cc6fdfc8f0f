namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Names the shapes that grouping checks run on.
/// </summary>
public sealed record ShapesGroupedParameters
{
    /// <summary>Which slide holds the shapes.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>How to locate the shapes that belong to the group.</summary>
    public required ShapeSelector Members { get; init; }

    /// <summary>Exact number of shapes that go in the group, if the rule fixes one.</summary>
    public int? Count { get; init; }
}
