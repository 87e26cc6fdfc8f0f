/*
 * Finds the runs that carry the given text on a slide, resolves each run's explicit solid fill
 * against the slide's theme, and passes only if every run matches the expected RGB color within
 * the tolerance.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Màu chữ (a:rPr/a:solidFill) của đoạn text có nội dung chỉ định.</summary>
[Check(ExamApp.PowerPoint, "text_run_color_equals")]
internal sealed class TextRunColorCheck : PptCheck<TextRunColorParameters>
{
    /// <summary>
    /// Invalid color parameters throw before the slide is read. A missing text raises a
    /// failed-check exception instead of returning a result.
    /// </summary>
    protected override CheckResult Grade(PptContext context, TextRunColorParameters parameters)
    {
        if (!Rgb.TryParse(parameters.Color, out var expected))
            throw new CheckParameterException($"color '{parameters.Color}' is not an RGB hex color");
        var slide = context.Slide(parameters.Slide);
        var runs = TextRuns.Find(slide, parameters.Text)
            ?? throw new CheckFailedException($"Không tìm thấy chữ \"{parameters.Text}\" trên {slide}.");
        var theme = slide.Presentation.Theme(slide.PartName);
        var colors = runs.Select(r =>
        {
            var solid = r.Element(PptNs.A + "rPr")?.Element(PptNs.A + "solidFill");
            // Only the first child of solidFill is resolved. A run without one yields null.
            var fill = solid?.Elements().FirstOrDefault();
            return fill is null ? null : ColorMatcher.ResolveDrawingColor(fill, theme);
        }).ToList();
        var actual = string.Join(", ", colors.Select(c => c?.ToString() ?? "mặc định").Distinct());
        // A null color, meaning no explicit fill, always fails, even if the inherited color would
        // match.
        return CheckResult.From(
            colors.All(c => c is { } color && ColorMatcher.Matches(expected, color, parameters.Tolerance)),
            $"Chữ \"{parameters.Text}\" có màu đúng yêu cầu.",
            $"Chữ \"{parameters.Text}\" có màu {actual}, chưa đúng màu yêu cầu.",
            expected.ToString(), actual);
    }
}
