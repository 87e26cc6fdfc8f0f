/*
 * Records the view rotation of the first 3D model on slide 1 for the "model3d-views" calibration
 * set, as ax, ay and az strings.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The 3D model on slide 1 and its view rotation.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "model3d-views")]
internal sealed class Model3dViewExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        var model = slide.Shapes.FirstOrDefault(s => s.Kind == ShapeKind.Model3d);
        if (model is null) return null;

        // Invariant writes each angle with a dot separator under any culture, so 12.5 is stored as
        // "12.5".
        var (x, y, z) = Model3d.Rotation(model);
        return new JsonObject
        {
            ["ax"] = Invariant(x),
            ["ay"] = Invariant(y),
            ["az"] = Invariant(z)
        };
    }
}
