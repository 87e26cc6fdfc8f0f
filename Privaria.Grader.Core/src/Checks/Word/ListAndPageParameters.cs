namespace Privaria.Grader.Core.Checks.Word;

using Privaria.Exam.Package;

/// <summary>
/// Checks for the value a list starts at, read from the saved part.
/// </summary>
public sealed record ListStartValueParameters : IValidatableParameters
{
    /// <summary>
    /// The paragraph(s) to check — any list_item selector.
    /// </summary>
    public required ParagraphLocator Paragraphs { get; init; }

    /// <summary>
    /// The expected start value.
    /// </summary>
    public required int Start { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate() => Paragraphs.Validate("paragraphs");
}

/// <summary>
/// The expected page margins. Each margin is a length; a margin left out is not checked.
/// </summary>
public sealed record PageMarginsParameters : IValidatableParameters
{
    /// <summary>
    /// The expected top margin as a length, e.g. "1in", or nothing for no such margin.
    /// </summary>
    public string? Top { get; init; }

    /// <summary>
    /// The expected bottom margin, or nothing for no such margin.
    /// </summary>
    public string? Bottom { get; init; }

    /// <summary>
    /// The expected left margin, or nothing for no such margin.
    /// </summary>
    public string? Left { get; init; }

    /// <summary>
    /// The expected right margin, or nothing for no such margin.
    /// </summary>
    public string? Right { get; init; }

    /// <summary>
    /// The most a stored margin may differ from the expected one (default 0.01in).
    /// </summary>
    public string? Tolerance { get; init; } = "0.01in";

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // A tolerance alone leaves nothing to grade, so at least one of the four margins must be
        // given. When none is, this is the only error reported and the lengths are not checked.
        if (Top is null && Bottom is null && Left is null && Right is null) return ["give at least one of top, bottom, left, right"];
        // Every margin and the tolerance go through the same length check, each under its own
        // name. The errors from all five are joined, so one pass reports every bad value instead
        // of stopping at the first.
        return WordLengths.Validate(Top, "top").Concat(WordLengths.Validate(Bottom, "bottom")).Concat(
            WordLengths.Validate(Left, "left")).Concat(WordLengths.Validate(Right, "right")).Concat(WordLengths.Validate(Tolerance, "tolerance"));
    }
}

/// <summary>
/// Checks for the page orientation: the first section — or the given `page` — must have the
/// required orientation.
/// </summary>
public sealed record PageOrientationParameters : ILiveDependentParameters
{
    /// <summary>
    /// The required orientation: landscape or portrait.
    /// </summary>
    public required PageOrientation Orientation { get; init; }

    /// <summary>
    /// The (1-based) section that must have it; nothing for the first one.
    /// </summary>
    public int? Page { get; init; }

    /// <summary>
    /// What is required of the other sections.
    /// </summary>
    public OtherPages Others { get; init; }

    /// <inheritdoc/>
    public bool RequiresLive => Page is not null;
}

/// <summary>
/// What page border(s) are required; scope picks which sections must satisfy the rule.
/// </summary>
public sealed record PageBorderParameters : IValidatableParameters
{
    /// <summary>
    /// The border style (default "single").
    /// </summary>
    public string? Style { get; init; } = "single";

    /// <summary>
    /// The border width in points.
    /// </summary>
    public required double Width { get; init; }

    /// <summary>
    /// The border color.
    /// </summary>
    public required WordColor Color { get; init; }

    /// <summary>
    /// Which sections must satisfy the rule.
    /// </summary>
    public BorderScope Scope { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // Zero is rejected as well as negative widths. The error is kept in a list rather than
        // returned at once, so a bad color is still reported alongside it.
        IEnumerable<string> widthErrors = this.Width <= 0 ? ["width must be positive (points)"] : [];
        // Color errors come before the width error in the result.
        return this.Color.Validate("color").Concat(widthErrors);
    }
}
