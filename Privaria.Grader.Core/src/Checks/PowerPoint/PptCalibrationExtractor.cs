/*
 * Base class for the PowerPoint calibration extractors. Extract opens each .pptx sample in a
 * folder, takes its first slide, and asks the subclass's Fingerprint for the value that slide
 * shows. Each entry is keyed by the file name without its extension. Any sample that lacks a slide
 * or the value stops the whole run with InvalidDataException rather than being skipped.
 */
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Shared shape of the PowerPoint extractors: each sample shows its preset on slide 1.
/// </summary>
internal abstract class PptCalibrationExtractor : ICalibrationExtractor
{
    /// <summary>The expected value read off slide 1, or <c>null</c> when it is absent.</summary>
    protected abstract JsonObject? Fingerprint(PptSlide slide);

    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        // Ordinal sorting gives the entries a fixed order regardless of culture.
        var files = samples.EnumerateFiles("*.pptx")
            .Where(f => !f.Name.StartsWith("~$", StringComparison.Ordinal))
            .OrderBy(f => f.Name, StringComparer.Ordinal)
            .ToList();
        if (files.Count == 0)
            throw new InvalidDataException("no .pptx samples in " + samples.FullName);

        return files.Select(file =>
        {
            // Each package is disposed at the end of its lambda, and ToList runs every lambda
            // before Extract returns, so no reader outlives the call.
            using var opc = OpcPackageReader.Open(file.FullName);
            var presentation = new PresentationView(opc);
            var slide = presentation.Slides.FirstOrDefault()
                        ?? throw new InvalidDataException(file.Name + " has no slide");

            var value = Fingerprint(slide)
                        ?? throw new InvalidDataException($"{file.Name}: slide 1 does not show the preset");

            return new CalibrationEntry(Path.GetFileNameWithoutExtension(file.Name), value);
        }).ToList();
    }

    /// <summary>
    /// "0.###" rounds to three decimals and drops trailing zeros: 1.23456 gives "1.235" and 2.0
    /// gives "2".
    /// </summary>
    protected static string Invariant(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
}
