/*
 * Settings for checking a shape's size against a fixed width or height, or against another shape.
 * Validate lazily yields rule messages, then the selectors' own errors.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record ShapeSizeParameters : IValidatableParameters
{
    public required SlideSelector Slide { get; init; }

    public required ShapeSelector Shape { get; init; }

    public Length? Width { get; init; }

    public Length? Height { get; init; }

    public ShapeSelector? SameAs { get; init; }

    public Length? Tolerance { get; init; }

    public IEnumerable<string> Validate()
    {
        // Any one of the three targets satisfies this rule.
        if (Width is null && Height is null && SameAs is null)
        {
            yield return "give width, height or sameAs";
        }

        foreach (var error in Shape.Validate().Concat(SameAs?.Validate() ?? []))
        {
            yield return error;
        }
    }
}
