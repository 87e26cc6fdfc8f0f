namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>model3d_inserted</c>: a 3D model shape exists on the selected slides.</summary>
/// <param name="Slide">Selector for the slides that must contain a 3D model.</param>
/// <param name="Source">Optional relationship. When omitted, matches any 3D model shape; otherwise the model's Source attribute.</param>
public sealed record Model3dInsertedParameters
{
    /// <summary>
    /// Required, so System.Text.Json fails deserialization when the parameters omit a slide
    /// selector.
    /// </summary>
    public required SlideSelector Slide { get; init; }
    public string? Source { get; init; }
}
