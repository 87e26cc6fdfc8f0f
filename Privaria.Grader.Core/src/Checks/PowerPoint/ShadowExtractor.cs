/*
 * Records the first inner or outer shadow found on slide 1 for the "shadows" calibration set, as
 * the element name plus dir, blurRad and dist.
 */
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The outer or inner shadow of the first shape on slide 1 that has one.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "shadows")]
internal sealed class ShadowExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        // Shapes are tried in order, and within one a:effectLst the first innerShdw or outerShdw
        // child wins. Shapes with no effect list or no shadow are passed over.
        var effect = slide.Shapes
            .Select(s => s.ShapeProperties?.Element(PptNs.A + "effectLst"))
            .Where(e => e is not null)
            .Select(e => e!.Elements().FirstOrDefault(x =>
                x.Name.LocalName is "innerShdw" or "outerShdw"))
            .FirstOrDefault(e => e is not null);

        // Absent attributes are stored as "0", so every entry has all four keys.
        return effect is null ? null : new JsonObject
        {
            ["element"] = effect.Name.LocalName,
            ["dir"] = effect.Attribute("dir")?.Value ?? "0",
            ["blurRad"] = effect.Attribute("blurRad")?.Value ?? "0",
            ["dist"] = effect.Attribute("dist")?.Value ?? "0"
        };
    }
}
