/*
 * Grades three Word criteria from a document view: whether a numbered list starts at the required
 * value, whether each section's page margins match the sides the criterion gives within a
 * tolerance, and whether one page or every section has the required orientation. Each Grade
 * returns a CheckResult with a message plus expected and actual strings, and the margin and
 * orientation checks stop at the first mismatch. Orientation of a single page combines each
 * paragraph's section properties with the live page layout from the context.
 */
using System.Globalization;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// <c>list_start_value</c> — the numbered list starts at a given value.
/// Bullet lists are ignored: they have no number to compare.
/// </summary>
[Check(ExamApp.Word, "list_start_value")]
public sealed class ListStartValueCheck : WordCheck<ListStartValueParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ListStartValueParameters parameters)
    {
        WordDocumentView view = context.Document;
        // WordLists.Numbers skips bullet paragraphs and those with no displayed number, so only
        // the first numbered paragraph in document order is compared, and finding none fails.
        IReadOnlyList<int> numbers = WordLists.Numbers(view, WordLocate.Paragraphs(view, parameters.Paragraphs, null));
        string got = numbers.Count == 0 ? "không có danh sách số"
            : numbers[0].ToString(CultureInfo.InvariantCulture);
        return CheckResult.From(
            numbers.Count > 0 && numbers[0] == parameters.Start,
            $"Danh sách bắt đầu từ {parameters.Start}.",
            $"Danh sách bắt đầu từ {got}, cần {parameters.Start}.",
            expected: parameters.Start.ToString(CultureInfo.InvariantCulture),
            actual: got);
    }
}

/// <summary>
/// <c>page_margins</c> — the page margins of every section. The criterion text supplies
/// only the sides it mentions; unspecified sides are not examined.
/// </summary>
[Check(ExamApp.Word, "page_margins")]
public sealed class PageMarginsCheck : WordCheck<PageMarginsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, PageMarginsParameters parameters)
    {
        // The tolerance and each side's value are converted to twips, the unit of the raw pgMar
        // attributes compared below.
        double tolerance = WordLengths.Twips(parameters.Tolerance);
        (string Side, string? Inch)[] sides =
        [
            ("top", parameters.Top), ("bottom", parameters.Bottom),
            ("left", parameters.Left), ("right", parameters.Right)
        ];

        // Only the sides the criterion gives appear, e.g. "top 1, left 1.25"; the loop below uses
        // the same filter.
        string expected = string.Join(", ",
            sides.Where(s => s.Inch is not null).Select(s => $"{s.Side} {s.Inch}"));

        foreach (WordSection section in context.Document.Sections)
        {
            XElement? margins = section.Properties.Element(WordNames.W + "pgMar");
            foreach ((string side, string? inch) in sides.Where(s => s.Inch is not null))
            {
                // The absolute value is taken, so a negative attribute is compared by its size.
                double actual = Math.Abs(WordLengths.Attribute(margins, side));
                // The first mismatch fails the check; the actual string then lists every specified
                // side of that section, not just the failing one.
                if (!NumberMatcher.Matches(WordLengths.Twips(inch), actual, tolerance))
                    return CheckResult.Fail(
                        $"Lề {side} của section {section.Index + 1} là {WordLengths.Inches(actual)}, chưa đúng.",
                        expected,
                        string.Join(", ", sides.Where(s => s.Inch is not null)
                            .Select(s => $"{s.Side} {WordLengths.Inches(Math.Abs(WordLengths.Attribute(margins, s.Side)))}")));
            }
        }

        return CheckResult.Pass("Lề trang đúng ở mọi section.", expected, expected);
    }
}

/// <summary>
/// <c>page_orientation</c> — the orientation of a page, or of all pages. A section
/// break can give the next page another orientation, so a page's orientation is the
/// section it displays in, not the document as a whole.
/// </summary>
[Check(ExamApp.Word, "page_orientation")]
public sealed class PageOrientationCheck : WordCheck<PageOrientationParameters>
{
    internal override CheckResult Grade(WordCheckContext context, PageOrientationParameters parameters)
    {
        WordDocumentView view = context.Document;
        bool landscape = parameters.Orientation == PageOrientation.Landscape;
        string want = landscape ? "ngang" : "dọc";

        // With no page given, every section must match; failing sections are reported 1-based, so
        // wrong indexes 0 and 2 show as "1, 3".
        if (parameters.Page is not { } page)
        {
            List<int> against = view.Sections.Where(s => s.IsLandscape != landscape)
                .Select(s => s.Index + 1).ToList();
            return CheckResult.From(against.Count == 0, $"Mọi trang đều {want}.",
                $"Section {string.Join(", ", against)} chưa {want}.",
                expected: want,
                actual: against.Count == 0 ? want : $"section {string.Join(", ", against)} khác");
        }

        WordLiveState live = context.Live;
        // A page of -1 means the last page, taken from the live page count.
        int target = page == -1 ? live.PageCount : page;
        // Paragraphs are grouped by displayed page, keeping each one's section orientation, so a
        // page crossing a section break holds several values and all must match. A page with no
        // paragraphs has no entry and is reported as missing.
        var pages = view.Paragraphs
            .GroupBy(p => view.PageOf(p, live))
            .ToDictionary(g => g.Key, g => g.Select(p => view.SectionOf(p).IsLandscape).ToList());
        if (!pages.TryGetValue(target, out List<bool>? here))
            return CheckResult.Fail($"Tài liệu không có trang {target} (có {live.PageCount} trang).", want);
        if (here.Any(l => l != landscape))
            return CheckResult.Fail($"Trang {target} chưa {want}.",
                expected: $"trang {target} {want}",
                actual: $"trang {target} {(landscape ? "dọc" : "ngang")}");

        // With Opposite, any other page holding a paragraph in the wanted orientation fails, and
        // those pages are listed in ascending order.
        if (parameters.Others == OtherPages.Opposite)
        {
            List<int> others = pages.Where(p => p.Key != target && p.Value.Any(l => l == landscape))
                .Select(p => p.Key).Order().ToList();
            if (others.Count > 0)
                return CheckResult.Fail(
                    $"Không chỉ trang {target} mà cả trang {string.Join(", ", others)} cũng {want}.",
                    $"chỉ trang {target} {want}",
                    $"trang {target}, {string.Join(", ", others)} {want}");
        }

        return CheckResult.Pass($"Trang {target} đã {want}.",
            $"trang {target} {want}", $"trang {target} {want}");
    }
}
