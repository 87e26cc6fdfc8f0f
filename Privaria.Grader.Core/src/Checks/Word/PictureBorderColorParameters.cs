namespace Privaria.Grader.Core.Checks.Word;

/// <summary> The picture border color check's parameters: which picture, and
/// the expected border line color. "auto" is not valid for a picture's border
/// and fails validation. </summary>
public sealed record PictureBorderColorParameters
    : IValidatableParameters
{
    /// <summary> Which picture's border to read; defaults to the
    /// first picture. </summary>
    public DrawingLocator Target { get; init; }
        = new DrawingLocator { Kind = DrawingTarget.Picture };

    /// <summary> The expected border color. "auto" is rejected at
    /// validation. </summary>
    public required WordColor Color { get; init; }

    /// <summary>
    /// Returns every problem found, not only the first: the colour's own errors under the "color"
    /// name, plus one more when Color.Auto is set.
    /// </summary>
    public IEnumerable<string> Validate()
        => [
            .. Color.Validate("color"),
            .. Color.Auto is false
                ? []
                : new[] { "color cannot be auto for a picture border" },
        ];
}
