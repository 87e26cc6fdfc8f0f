namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters shared by CheckHyperlinkOnText and CheckNoHyperlinkOnText.
/// </summary>
public sealed record HyperlinkOnTextParameters
{
    /// <summary>
    /// Slide to inspect.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Text of the run whose <c>a:hlinkClick</c> we examine.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Expected click-through URL.
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// Optional text that must be absent.
    /// </summary>
    public string? AbsentText { get; init; }
}
