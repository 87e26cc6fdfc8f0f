/*
 * Immutable parameters naming a required layout and placeholder, with an optional region and a
 * below-title flag.
 */
using Privaria.Exam.Package;
using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record LayoutPlaceholderParameters
{
    public required string Layout { get; init; }

    public required string Placeholder { get; init; }

    /// <summary>
    /// Stays null when no region is given.
    /// </summary>
    public SlideRegion? Region { get; init; }

    /// <summary>
    /// False unless set.
    /// </summary>
    public bool BelowTitle { get; init; }
}
