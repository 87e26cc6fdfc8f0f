using System.Text.Json;
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Calibrates the Design → Document Formatting style sets: one sample per set, keyed by its file
/// name; the set's display name comes from the samples' names.json when it has one.
/// </summary>
[CalibrationExtractor(ExamApp.Word, StyleSetAppliedCheck.Table)]
public sealed class StyleSetExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
        => [.. WordSamples.Each(samples, (key, view) => new CalibrationEntry(key, ToJsonNode(
            new StyleSetFingerprint(WordSamples.Note(samples, key) ?? key, StyleSetProperties.Read(view.Styles), key + ".docx"))))];

    /// <summary>A fingerprint in the form the calibration tables store and read back.</summary>
    internal static JsonNode? ToJsonNode<T>(T value) => JsonSerializer.SerializeToNode(value, CalibrationTable.JsonOptions);
}
