namespace Privaria.Grader.Core.Checks.Word;

/// <summary> The picture artistic effect check's parameters. </summary>
public sealed record PictureArtisticEffectParameters
{
    /// <summary> Which picture; defaults to the first picture. </summary>
    public DrawingLocator Target { get; init; } = new DrawingLocator { Kind = DrawingTarget.Picture };

    /// <summary> The effect expected on the picture. </summary>
    public required string Effect { get; init; }
}
