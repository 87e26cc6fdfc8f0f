namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters that select shapes on a slide and describe their shadow.
/// </summary>
public sealed record ShapeShadowParameters
{
    /// <summary>
    /// The slide on which to look for
    /// <see cref="Shapes"/>.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Matches the shape(s) to modify.
    /// </summary>
    public required ShapeSelector Shapes { get; init; }

    /// <summary>
    /// The kind of shadow to apply.
    /// </summary>
    public required ShadowKind Kind { get; init; }

    /// <summary>
    /// The XML preset to apply, where <see cref="Kind"/> is <see cref="ShadowKind.Preset"/>.
    /// </summary>
    public string? Preset { get; init; }

    /// <summary>
    /// The shadow distance.
    /// </summary>
    public Length? Distance { get; init; }

    /// <summary>
    /// The maximum distance deviation to tolerate.
    /// </summary>
    public Length? Tolerance { get; init; }
}
