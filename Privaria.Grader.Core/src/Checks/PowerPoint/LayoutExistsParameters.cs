/*
 * Immutable parameters with a required name and an optional BasedOn value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record LayoutExistsParameters
{
    public required string Name { get; init; }

    /// <summary>
    /// Stays null when not given.
    /// </summary>
    public string? BasedOn { get; init; }
}
