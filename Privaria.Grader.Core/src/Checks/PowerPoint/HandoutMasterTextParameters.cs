/*
 * Immutable parameters pairing a required placeholder and text with the matching options inherited
 * from TextMatchOptions.
 */
using Privaria.Grader.Core.Matching;
using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record HandoutMasterTextParameters : TextMatchOptions
{
    public required string Placeholder { get; init; }

    public required string Text { get; init; }
}
