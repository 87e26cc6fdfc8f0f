/*
 * Grades Word table-of-contents tasks. TocInsertedCheck takes the TOC fields from WordTocs.Fields
 * and requires more of them than the start document had. It then accepts the first TOC that
 * passes, in order, the gallery, anchor, page and heading constraints. TocLevelsCheck requires
 * every TOC's \o switch to equal the From-To range.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "toc_inserted")]
public sealed class TocInsertedCheck : WordCheck<TocInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TocInsertedParameters parameters)
    {
        var view = context.Document;
        var tocs = WordTocs.Fields(view);
        // Page -1 means the last page, so After null with Page -1 gives "mục lục Automatic Table ở
        // trang cuối", and Page 3 gives " ở trang 3".
        var expected = "mục lục Automatic Table" + (parameters.After == null ? "" : $" sau {parameters.After}") + (parameters.Page is { } page ? page == -1 ? " ở trang cuối" : $" ở trang {page}" : "");
        if (tocs.Count == 0)
            return CheckResult.Fail("Chưa có mục lục.", expected, "không có");
        // A new TOC is detected only by count, so the answer must hold more TOC fields than the
        // start document.
        if (context.HasStart && WordTocs.Fields(context.Start).Count >= tocs.Count)
            return CheckResult.Fail("Chưa chèn mục lục mới.", expected, "không có mục lục mới");

        // A page lookup against the live document is built only when the parameters require it,
        // and null is passed otherwise.
        Func<WordParagraph, int> pageOf = parameters.RequiresLive ? x => view.PageOf(x, context.Live) : null!;
        var anchor = parameters.After == null ? null : WordLocate.Paragraph(view, parameters.After, pageOf);
        string? fault = null;
        // Phải còn ít nhất một mục lục đáp ứng đủ mọi ràng buộc.
        foreach (var toc in tocs)
        {
            var gallery = WordTocs.GalleryControl(toc);
            // The TOC's first paragraph is the first paragraph in the gallery control that maps to
            // a document paragraph, falling back to the field's own first paragraph.
            var first = gallery?.Descendants(WordNames.W + "p").Select(view.ParagraphOf)
                .FirstOrDefault(x => x != null) ?? toc.FirstParagraph;
            // The first failing constraint wins. For the anchor, the TOC must start after it with
            // only empty paragraphs between: anchor index 4 and first index 7 require paragraphs 5
            // and 6 to be empty. A heading list, when non-empty, must contain the first
            // paragraph's text.
            fault = gallery == null
                ? "mục lục không chèn từ mẫu Automatic Table"
                : anchor != null && (first.Index <= anchor.Index || view.Paragraphs.Skip(anchor.Index + 1)
                    .Take(first.Index - anchor.Index - 1).Any(x => !x.IsEmpty))
                ? "mục lục không nằm ngay sau đoạn \"" + SectionBreakAtCheck.Short(anchor.Text) + "\""
                : parameters.Page is { } target && view.PageOf(first, context.Live) != (target == -1 ? context.Live.PageCount : target)
                    ? $"mục lục bắt đầu ở trang {view.PageOf(first, context.Live)}"
                    : parameters.Heading is { Count: > 0 } heading && !heading.Any(h => WordLocate.Same(h, first.Text))
                        ? "tiêu đề mục lục là \"" + first.Text + "\""
                        : null;
            if (fault == null) return CheckResult.Pass("Đã chèn mục lục đúng chỗ.", expected, expected);
        }
        // The fault shown is the one from the last TOC examined.
        return CheckResult.Fail("Mục lục chưa đúng: " + fault + ".", expected, fault);
    }
}

[Check(ExamApp.Word, "toc_levels")]
public sealed class TocLevelsCheck : WordCheck<TocLevelsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TocLevelsParameters parameters)
    {
        var tocs = WordTocs.Fields(context.Document);
        var expected = $"{parameters.From}-{parameters.To}";
        if (tocs.Count == 0)
            return CheckResult.Fail("Tài liệu không có mục lục.", expected, "không có");
        // Spaces are stripped, so "1 - 3" compares equal to "1-3". A missing switch yields a
        // placeholder that never matches.
        var levels = tocs.Select(t => t.Switch("o")?.Replace(" ", "") ?? "(không có \\o)").ToList();
        var values = string.Join(", ", levels);
        return CheckResult.From(levels.All(l => l == expected),
            "Mục lục hiển thị cấp " + expected + ".",
            $"Mục lục đang hiển thị cấp {values}, cần {expected}.", expected, values);
    }
}
