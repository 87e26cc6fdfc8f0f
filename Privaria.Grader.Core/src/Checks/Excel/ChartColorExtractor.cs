using System.Text.Json;
using Privaria.Grader.Core.Calibration;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The color-palette calibration table — one entry per palette named in the
/// <c>colors-*.xlsx</c> samples, holding the color style id its charts save. A palette must
/// save the same id on every chart type.
/// </summary>
[CalibrationExtractor(ExamApp.Excel, "chart-colors")]
public sealed class ChartColorExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        // Maps a normalised palette name to the first style id seen for it; the order list keeps
        // first-seen order, since the dictionary is not relied on for ordering.
        var palettes = new Dictionary<string, int>();
        var order = new List<string>();
        foreach (var (kind, element, chart) in ChartCalibrationSamples.Read(samples, "colors"))
        {
            // A sample chart without a color style part can't calibrate anything, so the whole
            // extraction fails rather than skipping it.
            var styleId = chart.ColorStyleId ?? throw new InvalidDataException(
                $"{kind}/{element} has no color style part");
            // Names are compared without hyphens and case-insensitively (invariant culture), so
            // "Color-Ful" and "colorful" are the same palette.
            string name = element.Replace("-", "", StringComparison.Ordinal)
                .ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (palettes.TryGetValue(name, out int prior))
            {
                // The same palette seen on a second chart type must save the same id; a mismatch
                // stops extraction instead of keeping either id.
                if (prior != styleId)
                    throw new InvalidDataException(
                        $"palette {name} saves id {prior} on one chart type and {styleId} on {kind}");
                continue;
            }
            palettes[name] = styleId;
            order.Add(name);
        }
        return [.. order.Select(k => new CalibrationEntry(k,
            JsonSerializer.SerializeToNode(new ColorPaletteFingerprint(palettes[k]),
                CalibrationTable.JsonOptions)))];
    }
}
