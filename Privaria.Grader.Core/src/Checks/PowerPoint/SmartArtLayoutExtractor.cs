/*
 * Records the layout of the first SmartArt diagram on slide 1 for the "smartart-layouts"
 * calibration set, identified by the uniqueId on the root of the layout part.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The SmartArt diagram on slide 1 and its layout part, by <c>uniqueId</c>.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "smartart-layouts")]
internal sealed class SmartArtLayoutExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        var diagram = slide.Shapes.FirstOrDefault(s => s.Kind == ShapeKind.SmartArt);
        // The layout part is found by following the r:lo relationship of the diagram's dgm:relIds
        // from the part that owns the diagram. A missing diagram, relationship, part or uniqueId
        // anywhere in that chain yields null.
        var relIds = diagram?.Element.Descendants(PptNs.Dgm + "relIds").FirstOrDefault();
        var layout = diagram is null ? null :
            slide.Presentation.Target(diagram.OwnerPart, relIds?.Attribute(PptNs.R + "lo")?.Value);

        var uniqueId = layout is null ? null :
            slide.Presentation.TryXml(layout)?.Root?.Attribute("uniqueId")?.Value;

        return uniqueId is null ? null : new JsonObject { ["uniqueId"] = uniqueId };
    }
}
