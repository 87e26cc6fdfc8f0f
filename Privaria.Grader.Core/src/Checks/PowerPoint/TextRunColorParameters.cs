namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for the <c>TextRunColor</c> check: asserts that at least
/// one text run carrying exactly the given text has an explicit run
/// fill (<c>&lt;a:rPr&gt;&lt;a:solidFill&gt;</c>) whose resolved color
/// matches the expectation within tolerance.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="ShapeColorParameters"/> works at shape level; this check
/// verifies color at text-run level through the OOXML parse path, so an
/// exam declares the text and the expected color, and the engine grades
/// whether a run carrying that text has that color.
/// </para>
/// <para>
/// Whether a specific shape carries a run of a given text is decided by
/// the authoring tool, so the exam's outcome is whether the student
/// applied the required color; the check is the verification half only.
/// A source whose runs carry no run fill of that color fails it.
/// </para>
/// </remarks>
/// <param name="Slide">
/// 1-based slide selector; required. See <see cref="SlideSelector"/>: the
/// check enumerates text runs in the saved slide part directly, at every
/// nesting depth (body shapes, group members, table cells).
/// </param>
/// <param name="Text">
/// The expected run text, compared exactly (case-sensitive, no trim): a
/// candidate run is every <c>&lt;a:t&gt;</c> whose decoded content equals
/// this string.
/// </param>
/// <param name="Color">
/// Expected run color as a <c>#RRGGBB</c> literal.
/// </param>
/// <param name="Tolerance">
/// Per-channel tolerance: each of the actual color's R, G, B bytes must lie
/// within ±<see cref="Tolerance"/> of the expected color's. Defaults to 3,
/// matching <see cref="ShapeColorParameters"/>.
/// </param>
public sealed record TextRunColorParameters
{
    /// <summary>
    /// There is no shape selector here, so a matching run anywhere on the slide satisfies the
    /// check.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Surrounding spaces count, so " Total" and "Total" are different runs.
    /// </summary>
    public required string Text { get; init; }

    public required string Color { get; init; }

    /// <summary>
    /// This is a per-channel byte tolerance. With the default of 3, an expected #336699 accepts red
    /// 0x30 to 0x36 and likewise for the other channels. Use 0 to require an exact color.
    /// </summary>
    public int Tolerance { get; init; } = 3;
}
