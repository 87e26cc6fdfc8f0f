using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Parameters for the shape-inserted check: requires a shape of the
/// named preset, optionally with given text and wrap / alignment settings.
/// Text uses the shared TextMatchOptions semantics.
/// </summary>
public sealed record ShapeInsertedParameters : TextMatchOptions
{
    public required string Preset { get; init; }

    /// <summary>
    /// Text, Wrap, Horizontal and Vertical are optional, so null means no requirement. Only Preset
    /// must always be given.
    /// </summary>
    public string? Text { get; init; }

    public WrapStyle? Wrap { get; init; }

    public HorizontalAlign? Horizontal { get; init; }

    public VerticalAlign? Vertical { get; init; }
}
