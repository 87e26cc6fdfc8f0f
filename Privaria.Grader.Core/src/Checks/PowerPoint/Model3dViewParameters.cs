namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>model3d_view_is</c>: a 3D model matches a stored camera and rotation.</summary>
/// <param name="Slide">Selector for the slides that should contain the 3D model.</param>
/// <param name="Shape">Selector for the 3D model shape. When absent, the single 3D model across the selected slides.</param>
/// <param name="View">Fixture name under fixtures/views/.</param>
/// <param name="Tolerance">Allowed maximum element-wise rotation deviation. Default 1, the lesson corpus' measured drag-jitter bound.</param>
public sealed record Model3dViewParameters
{
    public required SlideSelector Slide { get; init; }
    public ShapeSelector? Shape { get; init; }
    /// <summary>
    /// Required like Slide, so a missing view name fails deserialization.
    /// </summary>
    public required string View { get; init; }
    /// <summary>
    /// The initializer keeps 1 when the JSON omits it; each rotation element is compared
    /// separately, so a stored 30 accepts 29 to 31.
    /// </summary>
    public double Tolerance { get; init; } = 1;
}
