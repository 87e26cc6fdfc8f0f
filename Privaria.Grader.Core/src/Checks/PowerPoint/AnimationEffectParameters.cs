
namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Settings for an effect check. Slide, Shape and Effect are required and have no defaults.
/// </summary>
public sealed record AnimationEffectParameters
{
    /// <summary>Slide áp dụng validate này.</summary>
    public required SlideSelector Slide { get; init; }
    /// <summary>Shape dùng animation validate này</summary>
    public required ShapeSelector Shape { get; init; }
    public required string Effect { get; init; }
}
