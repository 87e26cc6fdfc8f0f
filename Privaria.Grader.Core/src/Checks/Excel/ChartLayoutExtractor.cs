using Privaria.Grader.Core.Calibration;
using Privaria.Exam.Package;
using System.Text.Json.Nodes;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The calibration table for the chart-layout checks — one entry per
/// <c>layouts-*.xlsx</c> sample chart, keyed <c>kind/element</c>, holding the feature vector
/// <see cref="ChartLayoutFingerprint"/> produces for that chart.
/// </summary>
[CalibrationExtractor(ExamApp.Excel, "chart-layouts")]
public sealed class ChartLayoutExtractor : ICalibrationExtractor
{
    /// <summary>
    /// Entries follow the sample order from ChartCalibrationSamples.Read, so the table is stable
    /// across runs; no samples makes Read throw.
    /// </summary>
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples) =>
        [.. ChartCalibrationSamples.Read(samples, "layouts").Select(s => new CalibrationEntry(
            $"{s.Kind}/{s.Element}", ToJsonObject(ChartLayoutFingerprint.Of(s.Chart))))];

    /// <summary>
    /// Every feature value is stored as a JSON string, whatever it looks like, keyed by the feature
    /// name.
    /// </summary>
    private static JsonObject ToJsonObject(Dictionary<string, string> features) =>
        new(features.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)JsonValue.Create(f.Value))));
}
