namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// A built-in header or footer design, by its calibrated name (matched by slug); optionally the
/// Different First Page setting.
/// </summary>
public sealed record HeaderFooterBuiltinParameters
{
    public HeaderFooterKind Kind { get; init; }

    public required string Name { get; init; }

    public bool? DifferentFirstPage { get; init; }
}
