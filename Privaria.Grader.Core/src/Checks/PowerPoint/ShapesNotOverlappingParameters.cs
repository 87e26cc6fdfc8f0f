/*
 * Settings for checking overlap among shapes picked by one selector; it defines no Validate.
 */
namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record ShapesNotOverlappingParameters
{
    public required SlideSelector Slide { get; init; }

    public required ShapeSelector Shapes { get; init; }

    public int? Count { get; init; }
}
