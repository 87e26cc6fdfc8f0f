namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for CheckInkHighlight and CheckNoInkHighlight.
/// </summary>
public sealed record InkHighlightParameters
{
    /// <summary>
    /// Slide that contains the highlighted text.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Required highlighted text.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Required ink color as hex RGB. Null = no color check.
    /// </summary>
    public string? Color { get; init; }

    /// <summary>
    /// Required minimum ink width. Null = no width check.
    /// </summary>
    public Length? Width { get; init; }

    /// <summary>
    /// Tolerance applied to <c>Width</c>. Null means "use the default".
    /// </summary>
    public Length? WidthTolerance { get; init; }

    /// <summary>
    /// Per-channel tolerance for the color comparison. Defaults to 16.
    /// </summary>
    public int ColorTolerance { get; init; } = 16;
}
