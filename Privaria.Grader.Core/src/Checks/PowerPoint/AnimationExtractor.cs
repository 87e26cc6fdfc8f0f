/*
 * Records the first animation effect on slide 1 for the "animations" calibration set, which
 * AnimationDurationCheck looks up by effect name.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The first effect on slide 1, recorded as <c>presetClass</c>/<c>presetID</c>/<c>presetSubtype</c>.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "animations")]
internal sealed class AnimationExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        // The effect is the first p:cTn in document order that carries presetClass, and timing
        // nodes without one are skipped. A missing presetID or presetSubtype is stored as "0".
        var effect = slide.Timing?.Descendants(PptNs.P + "cTn")
            .FirstOrDefault(c => c.Attribute("presetClass") is not null);
        if (effect is null) return null;

        return new JsonObject
        {
            ["presetClass"] = effect.Attribute("presetClass")!.Value,
            ["presetID"] = effect.Attribute("presetID")?.Value ?? "0",
            ["presetSubtype"] = effect.Attribute("presetSubtype")?.Value ?? "0"
        };
    }
}
