/*
 * Immutable parameters naming a required layout, a level and an optional image.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record LayoutBulletPictureParameters
{
    public required string Layout { get; init; }

    /// <summary>
    /// Defaults to 1 when not given.
    /// </summary>
    public int Level { get; init; } = 1;

    public string? Image { get; init; }
}
