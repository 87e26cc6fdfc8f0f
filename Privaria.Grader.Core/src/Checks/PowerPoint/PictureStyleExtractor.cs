/*
 * Records the shape properties of the first picture on slide 1 for the "picture-styles"
 * calibration set.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The picture on slide 1 and its shape properties.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "picture-styles")]
internal sealed class PictureStyleExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        var properties = slide.Shapes.FirstOrDefault(s => s.Kind == ShapeKind.Picture)?.ShapeProperties;
        // A missing picture or a picture without shape properties yields null, which the base
        // class turns into an error for that sample.
        if (properties is null) return null;

        return XmlSignature.Capture(properties, ["xfrm"]);
    }
}
