namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Checks whether a slide background picture exactly matches an image asset with optional tolerance.
/// </summary>
public sealed record SlideBackgroundPictureParameters
{
    /// <summary>
    /// Target slide. For example, Index = 5 means the 5th slide in order.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Expected background image file in the package, for example examFile("picture.png").
    /// </summary>
    public string? Image { get; init; }

    /// <summary>
    /// Transparency value between 0.0 and 1.0.
    /// </summary>
    public double? Transparency { get; init; }

    /// <summary>
    /// Allowed average RGB channel difference from 0 to 255. Defaults to 1.
    /// </summary>
    public double Tolerance { get; init; } = 1;

    /// <summary>
    /// Whether no other slide may have the same effective background.
    /// </summary>
    public bool OnlyThisSlide { get; init; } = true;
}
