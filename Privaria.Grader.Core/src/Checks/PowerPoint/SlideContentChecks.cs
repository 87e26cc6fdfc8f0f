/*
 * Grades two ways of adding slides: a slide brought in from another file, and slides built from an
 * outline. The import check first looks for a marker text, then, when a source is named, matches
 * picture hashes between the source package and the slide. The outline check reads the slides
 * after the anchor named by After, either by searching listed texts in order or by matching one
 * title per slide, and uses FollowedBy to mark where the new slides end.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// A slide imported from another file: it carries the imported content (marked with the given
/// text) and, when a source file is given, at least one of the pictures of that file.
/// </summary>
[Check(ExamApp.PowerPoint, "slide_inserted_from_file")]
internal sealed class SlideInsertedFromFileCheck : PptCheck<SlideInsertedFromFileParameters>
{
    protected override CheckResult Grade(PptContext context, SlideInsertedFromFileParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);

        // The marker text fails fast, so the source package is opened only for slides that already
        // carry it.
        if (!TextMatcher.Contains(slide.Text, parameters.TextContains, SlideSelector.Loose))
        {
            return CheckResult.Fail($"{Capital(slide)} không phải slide chèn từ tệp (không có chữ \"{parameters.TextContains}\").",
                parameters.TextContains, null);
        }

        if (parameters.Source is { } source)
        {
            var sourceImages = MediaHashes(context.ResourcePath(source));
            // One picture shape whose image part hashes to any of the source's media hashes is
            // enough to count as copied.
            bool copied = slide.Shapes.Any(s => s.ImagePart is { } part && sourceImages.Contains(slide.Presentation.Hash(part)));
            if (!copied)
            {
                return CheckResult.Fail($"{Capital(slide)} không chứa hình ảnh của {source}.", source, null);
            }
        }

        return CheckResult.Pass($"{Capital(slide)} là slide chèn từ tệp.");
    }

    private static string Capital(PptSlide slide) => $"Slide {slide.Index}";

    private static HashSet<string> MediaHashes(string path)
    {
        using OpcPackageReader pkg = OpcPackageReader.Open(path);
        // ToHashSet runs the query while the package is still open; a lazy sequence returned past
        // the using would read from a disposed reader.
        return pkg.PartNames.Where(p => p.StartsWith("/ppt/media/", StringComparison.OrdinalIgnoreCase))
            .Select(pkg.Sha256).ToHashSet(StringComparer.Ordinal);
    }
}

/// <summary>
/// A slide outline was turned into new slides — either checked by texts that must appear in
/// order across the new slides, or by one slide per outline title, in order.
/// </summary>
[Check(ExamApp.PowerPoint, "slides_from_outline")]
internal sealed class SlidesFromOutlineCheck : PptCheck<SlidesFromOutlineParameters>
{
    protected override CheckResult Grade(PptContext context, SlidesFromOutlineParameters parameters)
    {
        if (parameters.Texts.Count > 0)
        {
            return GradeTexts(context, parameters);
        }

        return GradeTitles(context, parameters);
    }

    private static CheckResult GradeTexts(PptContext context, SlidesFromOutlineParameters parameters)
    {
        PresentationView presentation = context.Presentation;
        PptSlide anchor = context.Slide(parameters.After);
        // Skipping anchor.Index slides starts at the slide whose zero-based position equals the
        // anchor's Index, e.g. Index 2 starts at the third slide; stop is the first slide from
        // there matching FollowedBy.
        PptSlide? stop = presentation.Slides.Skip(anchor.Index).FirstOrDefault(parameters.FollowedBy!.Matches);

        // If no slide matches, TakeWhile keeps all remaining slides, but the next test fails
        // anyway.
        var inserted = presentation.Slides.Skip(anchor.Index).TakeWhile(s => !ReferenceEquals(s, stop)).ToList();
        string expected = string.Join(" | ", parameters.Texts);
        string actual = string.Join(" | ", inserted.Select(s => s.Title));

        if (stop is null || inserted.Count == 0)
        {
            return CheckResult.Fail($"Không có slide mới nào giữa {anchor} và {parameters.FollowedBy.Describe()}.",
                expected, actual);
        }

        // Each normalized outline text is searched case-insensitively from the end of the previous
        // match, so texts must appear in order without overlap: in body "a b c", "b" then "a"
        // fails because "a" lies before the offset.
        string body = TextMatcher.Normalize(string.Join("\n", inserted.Select(s => s.Text)), SlideSelector.Loose);
        int offset = 0;
        foreach (string text in parameters.Texts)
        {
            int found = body.IndexOf(TextMatcher.Normalize(text, SlideSelector.Loose), offset, StringComparison.OrdinalIgnoreCase);
            if (found < 0)
            {
                return CheckResult.Fail($"Các slide mới sau {anchor} thiếu \"{text}\" (hoặc sai thứ tự) so với dàn bài.",
                    expected, actual);
            }
            // The offset moves by the normalized text's length, the length of the match in body.
            offset = found + TextMatcher.Normalize(text, SlideSelector.Loose).Length;
        }

        return CheckResult.Pass($"Đã tạo {inserted.Count} slide từ dàn bài sau {anchor}.", expected, actual);
    }

    private static CheckResult GradeTitles(PptContext context, SlidesFromOutlineParameters parameters)
    {
        PresentationView presentation = context.Presentation;
        PptSlide anchor = context.Slide(parameters.After);
        string expected = string.Join(" | ", parameters.Titles);
        // At most Titles.Count slides are taken; a shorter list fails at the first index past its
        // end.
        List<PptSlide> rest = presentation.Slides.Skip(anchor.Index).Take(parameters.Titles.Count).ToList();
        string actual = string.Join(" | ", rest.Select(s => s.Title));

        for (int i = 0; i < parameters.Titles.Count; i++)
        {
            if (i >= rest.Count || !TextMatcher.Matches(parameters.Titles[i], rest[i].Title, SlideSelector.Loose))
            {
                return CheckResult.Fail($"Các slide sau {anchor} chưa đúng dàn bài: cần tiêu đề {PptText.List(parameters.Titles)}.",
                    expected, actual);
            }

            IReadOnlyList<string>? texts = parameters.Bodies?[i];
            if (texts is { Count: > 0 })
            {
                // Title and centered-title placeholders are left out, so a text found only in the
                // title does not count as body content.
                string body = string.Join("\n", rest[i].Shapes.Where(s => s.PlaceholderType is not ("title" or "ctrTitle")).Select(s => s.Text));
                var missing = texts.Where(t => !TextMatcher.Contains(body, t, SlideSelector.Loose)).ToList();
                if (missing.Count > 0)
                {
                    return CheckResult.Fail($"Slide \"{parameters.Titles[i]}\" thiếu nội dung {PptText.List(missing)}.",
                        expected, actual);
                }
            }
        }

        if (parameters.FollowedBy is { } stop)
        {
            // With anchor Index 2 and three titles, positions 2 to 4 hold the new slides and
            // position 5 must match FollowedBy.
            PptSlide? after = presentation.Slides.ElementAtOrDefault(anchor.Index + parameters.Titles.Count);
            if (after is null || !stop.Matches(after))
            {
                return CheckResult.Fail($"Sau các slide mới không phải {stop.Describe()}.", expected, actual);
            }
        }

        return CheckResult.Pass($"Đã tạo các slide từ dàn bài sau {anchor}.", expected, actual);
    }
}
