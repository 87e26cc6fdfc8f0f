namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for the <c>ChartDataTable</c> check: asserts an embedded
/// chart carries, or does not carry, the plot-area data table (the
/// grid of series values shown beneath the plot).
/// </summary>
/// <remarks>
/// <para>
/// The data table is present iff the chart's <c>&lt;c:plotArea&gt;</c>
/// holds a <c>&lt;c:dTable&gt;</c> element, optionally also requiring
/// its legend keys setting.
/// </para>
/// <para>
/// Whether a given source chart already carries the data table is
/// decided by the chart's authoring tool, so the exam's outcome is
/// whether the student toggled it.
/// </para>
/// </remarks>
/// <param name="Slide">
/// 1-based slide selector; required. Resolution identical to
/// <see cref="ChartDataParameters"/>: the slide's
/// <c>drawingml/2006/chart</c> graphic frames in document order.
/// </param>
/// <param name="Shape">
/// Optional shape selector; defaults to Index 1 (the first chart).
/// </param>
/// <param name="ShowKeys">
/// Optional additional assertion on a present data table: when set, the
/// table must also carry the matching <c>c:showKeys</c> value (whether
/// the series legend keys appear in the table's label cells). Defaults
/// to null, grading the presence of the data table alone.
/// </param>
public sealed record ChartDataTableParameters
{
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Null selects the first chart frame on the slide, matching ChartDataParameters.
    /// </summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>
    /// This is three-state. True or false asserts that exact c:showKeys value, while null skips the
    /// keys assertion. Do not collapse it to a plain bool, or "not asserted" would turn into "must
    /// be off".
    /// </summary>
    public bool? ShowKeys { get; init; }
}
