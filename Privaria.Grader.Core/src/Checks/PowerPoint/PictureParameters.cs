/*
 * Records holding the inputs of picture checks on slides, each pairing a required slide selector
 * and shape selector with one required value; init-only setters fix them after construction.
 */
using System.Diagnostics.CodeAnalysis;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Only this record derives from TextMatchOptions, so it also carries those inherited members.
/// </summary>
public sealed record PictureAltTextParameters : TextMatchOptions
{
    public required SlideSelector Slide { get; init; }
    public required ShapeSelector Shape { get; init; }
    public required string Text { get; init; }
}

public sealed record PictureStyleParameters
{
    public required SlideSelector Slide { get; init; }
    public required ShapeSelector Shapes { get; init; }
    public required string Style { get; init; }
}

public sealed record PictureArtisticEffectParameters
{
    public required SlideSelector Slide { get; init; }
    public required ShapeSelector Shapes { get; init; }
    public required string Effect { get; init; }
}

public sealed record PictureCropEdgeParameters
{
    public required SlideSelector Slide { get; init; }
    public required ShapeSelector Shape { get; init; }
    public required Edge Edge { get; init; }
    /// <summary>
    /// KeepScale stays true unless the caller sets it false.
    /// </summary>
    public bool KeepScale { get; init; } = true;
    /// <summary>
    /// Tolerance stays null when omitted.
    /// </summary>
    public Length? Tolerance { get; init; } = null;
}
