using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>PowerPoint.Transition</c> checks that assert a specific duration (in milliseconds) on a slide transition.</summary>
public sealed record TransitionDurationParameters
{
    /// <summary>Slide selector; analysis runs only over matching slides.</summary>
    public IReadOnlyList<SlideSelector>? Slides { get; init; }

    /// <summary>Expected transition duration in milliseconds.</summary>
    public required double Ms { get; init; }

    /// <summary>Tolerance window in milliseconds. Default 50 ms.</summary>
    public double Tolerance { get; init; } = 50.0;
}
