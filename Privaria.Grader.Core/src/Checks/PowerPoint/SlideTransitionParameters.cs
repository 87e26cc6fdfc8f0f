using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>PowerPoint.Transition</c> checks that require a specific transition effect on one or more slides.</summary>
public sealed record SlideTransitionParameters
{
    /// <summary>Slides that must have the specified transition effect applied.</summary>
    public IReadOnlyList<SlideSelector>? Slides { get; init; }

    /// <summary>Expected transition effect name (e.g. "Wipe Left to Right", "Fade", "Push").</summary>
    public required string Effect { get; init; }
}
