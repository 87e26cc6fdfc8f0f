/*
 * Grading checks for PowerPoint section membership, section layout, slide visibility and footer or
 * slide-number settings. Each check turns parameter slide references into slides with
 * context.Slide and compares them with the presentation model. It returns a CheckResult with pass
 * and fail messages plus expected and actual strings.
 */
using System.Collections.Generic;
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "section_contains_slides")]
internal sealed class SectionContainsSlidesCheck : PptCheck<SectionContainsSlidesParameters>
{
    protected override CheckResult Grade(PptContext context, SectionContainsSlidesParameters parameters)
    {
        var presentation = context.Presentation;
        var slides = parameters.Slides.Select(context.Slide).ToList();
        // Only the first section whose name loosely matches is used, even if later sections also
        // match.
        var section = presentation.Sections.FirstOrDefault(
            s => TextMatcher.Matches(parameters.Name, s.Name, SlideSelector.Loose));

        var expectedIndexes = PptText.Slides(slides.Select(s => s.Index));
        if (section is null)
        {
            return CheckResult.Fail($"Không có section tên \"{parameters.Name}\".", expectedIndexes,
                string.Join(", ", presentation.Sections.Select(s => s.Name)));
        }

        // A section slide id with no matching slide maps to index 0, which can never equal a real
        // expected index.
        var actual = section.SlideIds
            .Select(id => presentation.Slides.FirstOrDefault(s => s.Id == id)?.Index ?? 0)
            .ToList();
        // Both lists are sorted before comparison, so membership counts but order does not: a
        // section holding slides 3 and 1 passes when 1 and 3 are expected. Duplicates still must
        // match in number.
        return CheckResult.From(
            actual.Order().SequenceEqual(slides.Select(s => s.Index).Order()),
            $"Section \"{parameters.Name}\" gồm đúng các slide {expectedIndexes}.",
            $"Section \"{parameters.Name}\" gồm các slide {PptText.Slides(actual)}, cần {expectedIndexes}.",
            expected: expectedIndexes,
            actual: PptText.Slides(actual));
    }
}

[Check(ExamApp.PowerPoint, "sections_equal")]
internal sealed class SectionsEqualCheck : PptCheck<SectionsEqualParameters>
{
    protected override CheckResult Grade(PptContext context, SectionsEqualParameters parameters)
    {
        var presentation = context.Presentation;
        var expected = string.Join(", ", parameters.Sections.Select(s => Format(s.Name,
            s.Slides.Select(context.Slide).Select(x => x.Index))));
        var actual = string.Join(", ", presentation.Sections.Select(s => Format(s.Name,
            s.SlideIds.Select(id => presentation.Slides.FirstOrDefault(x => x.Id == id)?.Index ?? 0))));
        // Zip stops at the shorter list, so the count check comes first to stop extra or missing
        // sections from passing. Sections are compared pairwise by position, and slide ids must
        // appear in the same order within each section.
        var pass = parameters.Sections.Count == presentation.Sections.Count &&
                   parameters.Sections.Zip(presentation.Sections).All(pair =>
                       TextMatcher.Matches(pair.First.Name, pair.Second.Name, SlideSelector.Loose) &&
                       pair.First.Slides.Select(context.Slide).Select(s => s.Id)
                           .SequenceEqual(pair.Second.SlideIds));
        return CheckResult.From(pass, "Các section đúng yêu cầu.",
            $"Các section là {actual}, cần {expected}.", expected, actual);
    }

    /// <summary>
    /// Builds the section name followed by its slide list in square brackets, used for both the
    /// expected and actual summaries.
    /// </summary>
    internal static string Format(string name, IEnumerable<int> slides) => $"{name}[{PptText.Slides(slides)}]";
}

[Check(ExamApp.PowerPoint, "slide_hidden")]
internal sealed class SlideHiddenCheck : PptCheck<SlideHiddenParameters>
{
    protected override CheckResult Grade(PptContext context, SlideHiddenParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        // The last two arguments are the expected and actual visibility labels, built from the
        // requested state and the real state.
        return CheckResult.From(slide.Hidden == parameters.Hidden,
            parameters.Hidden ? $"Đã ẩn {slide}." : $"{slide} không bị ẩn.",
            parameters.Hidden ? $"Chưa ẩn {slide}." : $"{slide} đang bị ẩn.",
            parameters.Hidden ? "ẩn" : "hiện", slide.Hidden ? "ẩn" : "hiện");
    }
}

[Check(ExamApp.PowerPoint, "footer_settings")]
internal sealed class FooterSettingsCheck : PptCheck<FooterSettingsParameters>
{
    protected override CheckResult Grade(PptContext context, FooterSettingsParameters parameters)
    {
        var presentation = context.Presentation;
        // Excluded slides are compared by index, so the set stores indexes and not slide objects.
        var excluded = parameters.Exclude.Select(context.Slide).Select(s => s.Index).ToHashSet();
        var failures = new List<string>();
        foreach (var slide in presentation.Slides)
        {
            var footers = slide.Shapes.Where(s => s.PlaceholderType == "ftr").ToList();
            var numbers = slide.Shapes.Where(s => s.PlaceholderType == "sldNum").ToList();
            if (excluded.Contains(slide.Index))
            {
                // Because && binds tighter than ||, an excluded slide fails if a text check is
                // requested and any footer has non-blank text. It also fails if slide numbers are
                // requested and any number placeholder exists.
                if (parameters.Text is not null && footers.Any(f => f.Text.Trim().Length > 0) ||
                    parameters.SlideNumber && numbers.Count > 0)
                    failures.Add($"{slide} không được có chân trang");
                continue;
            }
            // A slide passes if at least one footer placeholder matches. The parameters object
            // also supplies the match options.
            if (parameters.Text is not null && !footers.Any(
                    f => TextMatcher.Matches(parameters.Text, f.Text, parameters)))
                failures.Add(footers.Count == 0 ? $"{slide} chưa có chân trang" : $"chân trang {slide} là \"{footers[0].Text}\"");
            // A sldNum placeholder alone is not enough; it must contain an a:fld element whose
            // type is slidenum.
            if (parameters.SlideNumber && !numbers.Any(n => n.Element
                    .Descendants(PptNs.A + "fld")
                    .Any(f => f.Attribute("type")?.Value == "slidenum")))
                failures.Add($"{slide} chưa hiện số slide");
        }

        // The message lists at most five failures, while the actual value joins all of them. On a
        // pass, actual equals the expected text.
        return CheckResult.From(failures.Count == 0, "Chân trang đúng yêu cầu.",
            "Chân trang chưa đúng: " + string.Join("; ", failures.Take(5)) + ".",
            parameters.Text, failures.Count == 0 ? parameters.Text : string.Join("; ", failures));
    }
}
