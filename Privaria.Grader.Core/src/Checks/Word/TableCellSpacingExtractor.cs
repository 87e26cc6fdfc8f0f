/*
 * Divides each "spacing-" sample's stored tblCellSpacing width in its first table by the length
 * parsed from the rest of its file name, then emits the two-decimal average of these ratios as one
 * "storedPerTyped" entry. Samples with other names or unparsed lengths are skipped. It throws if
 * no ratio remains or any differs from the first by more than 0.01.
 */
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Records the ratio between the stored inter-cell spacing and the spacing typed in each sample's name.
/// </summary>
[CalibrationExtractor(ExamApp.Word, "table-cell-spacing")]
public sealed class TableCellSpacingExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        List<double> ratios = WordSamples.Each(samples, (key, view) =>
        {
            if (!key.StartsWith("spacing-", StringComparison.Ordinal)
                || !WordLengths.TryTwips(key["spacing-".Length..], out double typed))
            {
                // Null marks a skipped sample, and OfType<double> drops it below.
                return (double?)null;
            }

            XElement? spacing = view.Tables[0].Properties?.Element(WordNames.W + "tblCellSpacing");
            double stored = WordLengths.Attribute(spacing, "w");
            return stored / typed;
        }).OfType<double>().ToList();
        if (ratios.Count == 0 || ratios.Any(r => Math.Abs(r - ratios[0]) > 0.01))
        {
            throw new InvalidDataException("cell spacing samples disagree: "
                + string.Join(", ", ratios));
        }

        return
        [
            new CalibrationEntry("storedPerTyped", JsonValue.Create(Math.Round(ratios.Average(), 2))!),
        ];
    }
}
