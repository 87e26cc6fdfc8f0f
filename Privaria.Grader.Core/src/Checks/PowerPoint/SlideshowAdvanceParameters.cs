namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Manual is required, so every instance must state the advance mode explicitly.
/// </summary>
public sealed record SlideshowAdvanceParameters {
  /// <summary>
  /// When <c>true</c>, the slides in a slideshow must be manually advanced (as opposed to automatically based on a timer).
  /// </summary>
  public required bool Manual { get; init; }
}
