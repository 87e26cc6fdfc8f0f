using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Parameters for the <c>ChartData</c> check: asserts the cached data
/// of an embedded chart's plotted series matches an expected category
/// and series value list.
/// </summary>
/// <remarks>
/// <para>
/// The check reads the chart's <em>cached values</em>, the
/// <c>&lt;c:numCache&gt;</c> stored with the chart at save, not the
/// embedded-workbook grid. The plotted figures are the cached ones.
/// </para>
/// <para>
/// Cached values are themselves a save artifact: a chart last
/// serialized by another tool may carry a stale cache. The reader
/// reports that as a factual readout; whether a missing or stale cache
/// is a defect is up to the exam.
/// </para>
/// </remarks>
/// <param name="Slide">
/// 1-based slide selector. Required. The check resolves the shape by
/// walking the slide's <c>&lt;p:graphicFrame&gt;</c> elements in
/// document order and filtering on
/// <c>schemas.openxmlformats.org/drawingml/2006/chart</c> graphic data.
/// </param>
/// <param name="Shape">
/// Shape selector. Optional: defaults to Index 1 (the first chart on
/// the slide).
/// </param>
/// <param name="Categories">
/// Expected category labels in source order. Empty skips the
/// categories assertion and grades the series values alone.
/// </param>
/// <param name="Series">
/// Expected plotted series, one per <c>&lt;c:ser&gt;</c> block, in
/// document order. Every declared series must resolve to a plotted
/// series; a declared series the chart does not carry fails.
/// </param>
/// <param name="Tolerance">
/// Absolute tolerance for every numeric comparison of series values.
/// Defaults to a small residual that absorbs serializer round-trip
/// error; override for tests that need a stricter or laxer bar.
/// </param>
public sealed record ChartDataParameters
{
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Null means the first chart frame on the slide, not the first shape of any kind.
    /// </summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so an exam that omits categories reaches the
    /// check as "skip the categories assertion".
    /// </summary>
    public IReadOnlyList<string> Categories { get; init; } = [];

    public required IReadOnlyList<ChartSeriesValues> Series { get; init; }

    /// <summary>
    /// The tolerance is absolute, not relative: an expected 12.5 accepts cached values within
    /// 0.000001 either side, and an expected 1000000 gets the same narrow band.
    /// </summary>
    public double Tolerance { get; init; } = 0.000001;
}
