using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for CheckZoomLink.
/// </summary>
public sealed record ZoomLinkParameters
{
    /// <summary>
    /// Required link kind.
    /// </summary>
    public required ZoomKind Kind { get; init; }

    /// <summary>
    /// Slide that contains the link.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Required target slides.
    /// </summary>
    public IReadOnlyList<SlideSelector> Targets { get; init; } = Array.Empty<SlideSelector>();

    /// <summary>
    /// Required section names.
    /// </summary>
    public IReadOnlyList<string> Sections { get; init; } = Array.Empty<string>();
}
