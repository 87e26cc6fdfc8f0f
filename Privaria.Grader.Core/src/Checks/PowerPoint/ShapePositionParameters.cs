/*
 * Settings for checking where a shape sits on a slide. Validate yields a message for each broken
 * rule as the caller enumerates, instead of stopping at the first one.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record ShapePositionParameters : IValidatableParameters
{
    public required SlideSelector Slide { get; init; }

    public required ShapeSelector Shape { get; init; }

    public required PositionMode Mode { get; init; }

    public SlideRegion? Region { get; init; }

    /// <summary>
    /// Bound to the JSON key "ref" rather than the property name.
    /// </summary>
    [JsonPropertyName("ref")]
    public ShapeSelector? Reference { get; init; }

    public Length? Tolerance { get; init; }

    public IEnumerable<string> Validate()
    {
        if (Mode is PositionMode.Region && Region is null)
        {
            yield return "mode region needs region";
        }

        if (Mode is not PositionMode.Region && Reference is null)
        {
            yield return $"mode {Mode} needs ref";
        }

        // A null Reference adds an empty sequence, so only Shape's errors appear then.
        foreach (var error in Shape.Validate().Concat(Reference?.Validate() ?? []))
        {
            yield return error;
        }
    }
}
