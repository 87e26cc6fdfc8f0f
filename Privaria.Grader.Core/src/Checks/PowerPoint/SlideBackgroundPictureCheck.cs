using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.PowerPoint;

// "Slide background picture".
// The background of the slide's own part (a <p:bg> element carrying an embedded picture). The image is matched by its dataset file name (resource hash), so a renamed copy is accepted.
[Check(ExamApp.PowerPoint, "slide_background_picture")]
sealed class SlideBackgroundPictureCheck : PptCheck<SlideBackgroundPictureParameters> {
    protected override CheckResult Grade(PptContext context, SlideBackgroundPictureParameters parameters) {
        PresentationView presentation = context.Presentation;
        PptSlide slide = context.Slide(parameters.Slide);
        XElement blip = BackgroundBlip(slide.Root);
        if (blip == null) return CheckResult.Fail($"Nền {slide} chưa phải là hình ảnh.");

        // `picture: "…"` identifies the background picture by its dataset file name (resolved to its content hash).
        string expectedHash = parameters.Image != null ? context.ResourceHash(parameters.Image) : null;
        // The relationship id resolves against the part that holds the blip, so each slide, layout
        // or master passes its own part name; an unresolvable id yields null and never equals a
        // hash.
        string BlipHash(XElement b, string owner) {
            string target = presentation.Target(owner, b.Attribute(PptNs.R + "embed")?.Value);
            return target == null ? null : presentation.Hash(target);
        }
        // Without a picture parameter only the presence of a picture background is checked, and
        // the only-this-slide test below is skipped.
        if (expectedHash != null && BlipHash(blip, slide.PartName) != expectedHash)
            return CheckResult.Fail($"Nền {slide} không phải ảnh {parameters.Image}.", parameters.Image, null);

        // `transparency: 30` means the picture is 30% transparent, i.e. an alpha modulation of 70% (asserted via NumberMatcher); the default 100000 means opaque.
        if (parameters.Transparency is double t) {
            bool numeric = NumberMatcher.TryParse(blip.Element(PptNs.A + "alphaModFix")?.Attribute("amt")?.Value, out double amt);
            // A missing or unparsable amt counts as fully opaque: amt 70000 gives 70%, so
            // transparency 30; no alphaModFix gives 100000, so transparency 0.
            double actualTransparency = 100.0 - Units.ThousandthsToPercent(numeric ? amt : 100000.0);
            if (!NumberMatcher.Matches(t, actualTransparency, parameters.Tolerance))
                return CheckResult.Fail($"Độ trong suốt của ảnh nền {slide} là {NumberMatcher.Format(actualTransparency)}%, cần {NumberMatcher.Format(t)}%.",
                    NumberMatcher.Format(t) + "%", NumberMatcher.Format(actualTransparency) + "%");
        }

        // `onlyThisSlide: true` asserts no other slide or layout uses that picture (applying a background to many slides is the wrong move).
        if (parameters.OnlyThisSlide && expectedHash != null) {
            // Slides are compared by reference, so the graded slide object itself is excluded even
            // if another slide has identical content.
            List<PptSlide> others = presentation.Slides.Where(s => !ReferenceEquals(s, slide) &&
                BackgroundBlip(s.Root) is { } b && BlipHash(b, s.PartName) == expectedHash).ToList();
            // Layouts and their masters are also scanned; masters are deduplicated because many
            // layouts share one, and parts that fail to load are ignored.
            List<(string owner, XElement root)> carriers = presentation.Layouts.Select(l => (owner: l.PartName, root: presentation.TryXml(l.PartName)?.Root)).Concat(
                presentation.Layouts.Select(l => l.MasterPart).Distinct().Select(m => (owner: m, root: presentation.TryXml(m)?.Root)))
                .Where(x => x.root is { } r && BackgroundBlip(r) is { } b && BlipHash(b, x.owner) == expectedHash).ToList();
            if (others.Count > 0 || carriers.Count > 0)
                return CheckResult.Fail($"Ảnh nền {parameters.Image} được áp cho cả {(others.Count > 0 ? string.Join(", ", others) : "slide master/bố cục")}, chỉ được áp cho {slide}.");
        }
        return CheckResult.Pass($"Nền {slide} là hình ảnh đúng yêu cầu.");
    }

    /// <summary>
    /// Only a background defined in the part's own cSld counts; an inherited background or a solid
    /// fill returns null.
    /// </summary>
    static XElement BackgroundBlip(XElement root) =>
        root.Element(PptNs.P + "cSld")?.Element(PptNs.P + "bg")?.Element(PptNs.P + "bgPr")?.Element(PptNs.A + "blipFill")?.Element(PptNs.A + "blip");
}
