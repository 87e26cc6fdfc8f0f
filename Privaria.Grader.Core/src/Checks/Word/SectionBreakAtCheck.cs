/*
 * Checks that a section break of the requested kind sits at one point: either just before an
 * anchor paragraph or just after a paragraph that ends with the given text. In both cases it finds
 * the section the break opens and compares that section's BreakType with the name JsonName gives.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Có ngắt section loại yêu cầu đúng điểm: ngay trước đoạn neo, hoặc ngay sau đoạn
/// kết thúc bằng cụm chữ.</summary>
[Check(ExamApp.Word, "section_break_at")]
public sealed class SectionBreakAtCheck : WordCheck<SectionBreakAtParameters>
{
    internal override CheckResult Grade(WordCheckContext context, SectionBreakAtParameters parameters)
    {
        var document = context.Document;
        var expected = JsonName(parameters.Kind);

        WordSection breakSection;
        if (parameters.Before is { } before)
        {
            var anchor = WordLocate.Paragraph(document, before);
            var current = document.SectionOf(anchor);
            // Index 0 means no break comes before the section. Otherwise every paragraph from the
            // start of the section up to the anchor must be empty: a section starting at 10 with
            // the anchor at 12 checks paragraphs 10 and 11.
            if (current.Index <= 0 || document.Paragraphs.Skip(current.FirstParagraph).Take(anchor.Index - current.FirstParagraph).Any(p => !p.IsEmpty))
                return CheckResult.Fail($"Chưa có ngắt section ngay trước \"{Short(anchor.Text)}\".", expected, "không có");
            breakSection = current;
        }
        else
        {
            // Only paragraphs outside table cells are searched, and a missing phrase throws an
            // exception instead of failing.
            var search = new WordTextSearch(document.Paragraphs.Where(p => p.Cell is null), true);
            var match = search.FindAll(parameters.AfterText).FirstOrDefault()
                        ?? throw new WordTargetNotFoundException($"Không tìm thấy \"{parameters.AfterText}\" trong tài liệu.");
            var last = match.Paragraphs[^1];
            var source = document.SectionOf(last);
            // cụm chữ phải nằm ở cuối đoạn
            var endsAtParagraph = search.Normalize(last.Text).EndsWith(search.Normalize(parameters.AfterText), StringComparison.Ordinal);
            // A break must follow: the source section cannot be the last one, and all paragraphs
            // after the match through the end of the section must be empty. With the match at 20
            // and the section ending at 22, paragraphs 21 and 22 are checked.
            var startsNew = source.Index < document.Sections.Count - 1
                            && document.Paragraphs.Skip(last.Index + 1).Take(source.LastParagraph - last.Index).All(p => p.IsEmpty);
            if (!endsAtParagraph || !startsNew)
                return CheckResult.Fail($"Chưa có ngắt section ngay sau \"{Short(parameters.AfterText)}\".", expected, "không có");
            breakSection = document.Sections[source.Index + 1];
        }

        return CheckResult.From(breakSection.BreakType == expected,
            $"Đã có ngắt section {expected} đúng chỗ.",
            $"Ngắt section ở đúng chỗ nhưng là loại {breakSection.BreakType}, cần {expected}.",
            expected, breakSection.BreakType);
    }

    /// <summary>
    /// Any kind not listed here falls through to oddPage.
    /// </summary>
    internal static string JsonName(SectionBreakType kind) => kind switch
    {
        SectionBreakType.NextPage => "nextPage",
        SectionBreakType.Continuous => "continuous",
        SectionBreakType.EvenPage => "evenPage",
        _ => "oddPage",
    };

    internal static string Short(string text) => text.Length <= 50 ? text : text[..50] + "…";
}
