/*
 * Grades a PowerPoint presentation with two checks, each registered by attribute for the
 * PowerPoint exam app. One reads the showPr element of the presentation-properties part to decide
 * whether the slideshow advances manually or by timings. The other builds one list of every
 * difference from the required slide count, texts, layouts and shapes, and passes only when that
 * list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Cách chuyển slide khi trình chiếu khớp với yêu cầu (thủ công hoặc theo thời gian).</summary>
[Check(ExamApp.PowerPoint, "slideshow_advance_mode")]
internal sealed class SlideshowAdvanceModeCheck : PptCheck<SlideshowAdvanceParameters>
{
    protected override CheckResult Grade(PptContext context, SlideshowAdvanceParameters parameters)
    {
        var presentation = context.Presentation;
        // showPr stays null when there is no presentation-properties part or its XML yields no
        // root, and that case is graded as timings.
        var showPr = presentation.PresPropsPart is { } part ? presentation.TryXml(part)?.Root?.Element(PptNs.P + "showPr") : null;
        var rawManual = showPr?.Attribute("useTimings")?.Value;
        // Only an explicit useTimings of "0" or "false" counts as manual; a missing attribute or
        // element yields timings.
        var manual = rawManual is "0" or "false";
        return CheckResult.From(
            manual == parameters.Manual,
            "Cách chuyển slide khi trình chiếu đúng yêu cầu.",
            manual
                ? "Trình chiếu đang đặt chuyển slide thủ công."
                : "Trình chiếu chưa đặt chuyển slide thủ công (Manually).",
            parameters.Manual ? "manual" : "timings",
            manual ? "manual" : "timings");
    }
}

/// <summary>Kiểm tra nội dung bản trình bày được giữ nguyên như đề yêu cầu: số slide, chữ, bố cục và hình.</summary>
[Check(ExamApp.PowerPoint, "content_preserved")]
internal sealed class ContentPreservedCheck : PptCheck<ContentPreservedParameters>
{
    protected override CheckResult Grade(PptContext context, ContentPreservedParameters parameters)
    {
        var presentation = context.Presentation;
        var problems = new List<string>();

        // The slide count is compared only when the parameters give one.
        if (parameters.SlideCount is { } slideCount && presentation.Slides.Count != slideCount)
            problems.Add($"có {presentation.Slides.Count} slide thay vì {slideCount}");

        // The texts of all slides are joined, so a required text may be found on any slide.
        var allText = string.Join("\n", presentation.Slides.Select(s => s.Text));
        problems.AddRange(parameters.Texts
            .Where(t => !TextMatcher.Contains(allText, t, SlideSelector.Loose))
            .Select(t => $"mất chữ \"{t}\""));

        problems.AddRange(parameters.Layouts
            .Where(l => presentation.FindLayout(l, null) is null)
            .Select(l => $"mất bố cục \"{l}\""));

        foreach (var shapeRef in parameters.Shapes)
        {
            var slide = shapeRef.Slide.Find(presentation);
            // A slide that cannot be found and a slide with zero matching shapes are both reported
            // as the shape being lost.
            if (slide is null || shapeRef.Shape.Select(slide.Shapes, context.ResourceHash).Count == 0)
                problems.Add($"mất {shapeRef.Shape.Describe()} trên {shapeRef.Slide.Describe()}");
        }

        // On failure, the joined problem list is used both in the message and as the actual value.
        return CheckResult.From(problems.Count == 0, "Nội dung bản trình bày được giữ nguyên.",
            $"Nội dung bản trình bày bị thay đổi: {string.Join("; ", problems)}.",
            expected: "giữ nguyên", actual: problems.Count == 0 ? "giữ nguyên" : string.Join("; ", problems));
    }
}
