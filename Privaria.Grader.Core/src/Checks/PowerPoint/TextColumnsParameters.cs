namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for the <c>TextColumns</c> check: asserts the text frame
/// of the identified shape is laid out in a given number of columns.
/// </summary>
/// <param name="Slide">
/// 1-based slide selector; required.
/// </param>
/// <param name="Shape">
/// Required shape selector; the target must carry a <c>p:txBody</c>.
/// </param>
/// <param name="Columns">
/// Expected column count, a positive integer.
/// </param>
public sealed record TextColumnsParameters
{
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Unlike the chart checks, the shape selector is required here and has no first-shape default.
    /// </summary>
    public required ShapeSelector Shape { get; init; }

    /// <summary>
    /// This has no default, so the exam must state the count; an unset int would otherwise read as
    /// 0 columns.
    /// </summary>
    public required int Columns { get; init; }
}
