
namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Settings for a motion-path check. Every property except Only must be set when the record is
/// created.
/// </summary>
public sealed record AnimationMotionPathParameters
{
    /// <summary>Slide áp dụng validate này.</summary>
    public required SlideSelector Slide { get; init; }
    /// <summary>Shape dùng animation validate này</summary>
    public required ShapeSelector Shape { get; init; }
    public required string Path { get; init; }
    public bool Only { get; init; } = false;
}
