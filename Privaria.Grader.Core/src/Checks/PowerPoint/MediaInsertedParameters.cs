namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>media_inserted</c>: an embedded audio or video asset exists on the slides.</summary>
/// <param name="Slide">Selector for the slides that must contain the media.</param>
/// <param name="Kind">Audio or Video presentation asset.</param>
/// <param name="Source">Optional source reference; when present the matching media relationship must target it.</param>
public sealed record MediaInsertedParameters
{
    public required SlideSelector Slide { get; init; }
    /// <summary>
    /// Required so an omitted kind fails deserialization instead of silently taking the enum's zero
    /// value.
    /// </summary>
    public required MediaKind Kind { get; init; }
    public string? Source { get; init; }
}
