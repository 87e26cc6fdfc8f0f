/*
 * Grades PowerPoint exam tasks about 3D models and audio or video clips on one slide. The
 * "inserted" checks first find shapes of the wanted kind on the slide and fail if there are none.
 * When a source is named, they also compare the hash of each candidate's embedded part with the
 * hash of that exam resource. The view check reads a model's axis rotations through Model3d and
 * compares them with a named preset. Angles are compared modulo whole turns.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Checks.Common;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "model3d_inserted")]
internal sealed class Model3dInsertedCheck : PptCheck<Model3dInsertedParameters>
{
    protected override CheckResult Grade(PptContext context, Model3dInsertedParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);
        List<PptShape> models = slide.Shapes.Where(s => s.Kind == ShapeKind.Model3d).ToList();
        if (models.Count == 0)
            return CheckResult.Fail($"{slide} chưa có mô hình 3D.");

        // A source, when named, decides which model counts — right kind is not enough.
        if (parameters.Source is { } source && Path.GetExtension(source).ToLowerInvariant() == ".glb")
        {
            string expected = context.ResourceHash(source);
            // One matching model is enough, even if the slide holds others.
            if (!models.Any(m => Model3d.Part(m) is { } part && slide.Presentation.Hash(part) == expected))
                return CheckResult.Fail($"Mô hình 3D trên {slide} không phải {source}.");
        }

        return CheckResult.Pass($"{slide} có mô hình 3D.");
    }
}

// A 3D model's orientation is stored as three rotations about the axes,
// in 60000ths of a degree, read here back into the degrees the preset was written in.
internal static class Model3d
{
    public static XElement? Element(PptShape shape) =>
        shape.Element.Descendants(PptNs.Am3d + "model3d").FirstOrDefault();

    /// <summary>
    /// Resolves the model's relationship id against its owning part to reach the embedded model
    /// file.
    /// </summary>
    public static string? Part(PptShape shape) =>
        shape.Presentation.Target(shape.OwnerPart, Element(shape)?.Attribute(PptNs.R + "embed")?.Value);

    public static (double X, double Y, double Z) Rotation(PptShape shape)
    {
        // Any missing element along this path leaves rot null, so every axis reads as 0.
        XElement? rot = Element(shape)?.Element(PptNs.Am3d + "trans")?.Element(PptNs.Am3d + "rot");

        return (Angle("ax"), Angle("ay"), Angle("az"));

        // Converts to degrees, so ax="5400000" gives 90. An absent or unparseable attribute gives
        // 0.
        double Angle(string name) =>
            NumberMatcher.TryParse(rot?.Attribute(name)?.Value, out double v) ? v / 60000d : 0;
    }
}

[Check(ExamApp.PowerPoint, "model3d_view_is")]
internal sealed class Model3dViewCheck : PptCheck<Model3dViewParameters>
{
    protected override CheckResult Grade(PptContext context, Model3dViewParameters parameters)
    {
        // Preset axis values are invariant-culture strings, and a missing axis counts as 0.
        JsonObject preset = Presets.Signature("model3d-views", parameters.View);
        double Expected(string axis) =>
            double.Parse(preset[axis]?.GetValue<string>() ?? "0", CultureInfo.InvariantCulture);

        // Without an explicit selector, the first shape chosen is whichever one the context picks
        // by the Model3d kind.
        PptSlide slide = context.Slide(parameters.Slide);
        (double x, double y, double z) = Model3d.Rotation(context.Shape(slide, parameters.Shape ?? new ShapeSelector
        {
            Kind = ShapeKind.Model3d
        }));

        double expectedX = Expected("ax");
        double expectedY = Expected("ay");
        double expectedZ = Expected("az");

        return CheckResult.From(
            AngleMatches(expectedX, x, parameters.Tolerance) &&
            AngleMatches(expectedY, y, parameters.Tolerance) &&
            AngleMatches(expectedZ, z, parameters.Tolerance),
            $"Mô hình 3D trên {slide} đã đặt góc nhìn {parameters.View}.",
            $"Góc nhìn mô hình 3D trên {slide} chưa phải {parameters.View}.",
            Format(expectedX, expectedY, expectedZ),
            Format(x, y, z));
    }

    /// <summary>
    /// "0.#" keeps at most one decimal, so 90 prints as "90°" and 12.34 as "12.3°".
    /// </summary>
    internal static string Format(double x, double y, double z) =>
        $"{x.ToString("0.#", CultureInfo.InvariantCulture)}°, " +
        $"{y.ToString("0.#", CultureInfo.InvariantCulture)}°, " +
        $"{z.ToString("0.#", CultureInfo.InvariantCulture)}°";

    // 360° and 0° are the same direction, so compare the rotation, not the number.
    private static bool AngleMatches(double expected, double actual, double tolerance)
    {
        // For expected 0 and actual 359.5, the remainder is -359.5, and adding 360 gives 0.5. For
        // expected 350 and actual 10, 340 becomes -20. The result always lands in [-180, 180].
        double delta = (expected - actual) % 360;
        if (delta > 180) delta -= 360;
        if (delta < -180) delta += 360;

        return Math.Abs(delta) <= tolerance;
    }
}

[Check(ExamApp.PowerPoint, "media_inserted")]
internal sealed class MediaInsertedCheck : PptCheck<MediaInsertedParameters>
{
    protected override CheckResult Grade(PptContext context, MediaInsertedParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);

        // Any kind other than Video is graded as audio.
        ShapeKind wanted = parameters.Kind == MediaKind.Video ? ShapeKind.Video : ShapeKind.Audio;
        List<PptShape> existing = slide.Shapes.Where(s => s.Kind == wanted).ToList();
        string noun = parameters.Kind == MediaKind.Video ? "video" : "âm thanh";
        if (existing.Count == 0)
            return CheckResult.Fail($"{slide} chưa có {noun}.");

        // "Inserted" means the clip the exam names, not just some clip of that kind.
        if (parameters.Source is { } source)
        {
            string expected = context.ResourceHash(source);
            // A shape without a media part never matches.
            if (!existing.Any(s => s.MediaPart is { } part && slide.Presentation.Hash(part) == expected))
                return CheckResult.Fail($"{noun} trên {slide} không phải tệp {source}.", expected: source);
        }

        // With no source named, the message simply ends after the noun.
        return CheckResult.Pass($"{slide} có {noun} {parameters.Source}.");
    }
}
