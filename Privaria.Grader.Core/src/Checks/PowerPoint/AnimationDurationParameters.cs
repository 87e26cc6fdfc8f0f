namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>PowerPoint.Animation</c> checks that assert a specific duration (in milliseconds) on an animation, filtered by slide, shape and optionally effect.</summary>
public sealed record AnimationDurationParameters
{
    /// <summary>Slide selector; analysis runs only over matching slides.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>Shape selector; analysis runs only over shapes whose animations match.</summary>
    public required ShapeSelector Shape { get; init; }

    /// <summary>Expected animation duration in milliseconds.</summary>
    public required double Ms { get; init; }

    /// <summary>Optional effect filter (e.g. <c>Fade</c>, <c>FanIn</c>). Omit to match any effect.</summary>
    public string? Effect { get; init; }

    /// <summary>Tolerance window in milliseconds. Default 50 ms.</summary>
    public double Tolerance { get; init; } = 50.0;
}
