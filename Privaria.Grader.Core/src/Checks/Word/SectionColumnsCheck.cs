/*
 * Checks the column layout of the sections that hold the target paragraphs. Each such section must
 * have the wanted column count and, where asked, the spacing and the line between columns. With
 * Exclusive it may hold no other non-empty paragraph besides the targets and an optional heading.
 * Grading stops at the first failing section.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Các đoạn đã chia cột đúng ý: số cột, khoảng cách, đường kẻ; với <c>strict</c> vùng
/// cột (= trọn section chứa) không chứa đoạn nào khác.</summary>
[Check(ExamApp.Word, "section_columns")]
public sealed class SectionColumnsCheck : WordCheck<SectionColumnsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, SectionColumnsParameters parameters)
    {
        var document = context.Document;
        var targets = WordLocate.Paragraphs(document, parameters.Paragraphs);
        var yeuCau = $"{parameters.Count} cột" + (parameters.Spacing == null ? "" : ", cách " + parameters.Spacing)
                     + (parameters.Separator is { } s ? s ? ", có đường kẻ" : ", không kẻ" : "");
        // Several targets can share one section, so each section is graded once.
        foreach (var owner in targets.Select(document.SectionOf).Distinct())
        {
            var cols = owner.Properties.Element(WordNames.W + "cols");
            // Without w:cols or its attributes, the defaults are one column and 720 twips (half an
            // inch) of spacing.
            var num = NumberMatcher.TryParse(WordNames.WAttr(cols, "num"), out var n) ? (int)n : 1;
            var space = NumberMatcher.TryParse(WordNames.WAttr(cols, "space"), out var sp) ? sp : 720;
            var separator = cols?.Attribute(WordNames.W + "sep") is { } se && OnOffText.OnOffValue(se.Value);
            var actual = $"{num} cột, cách {WordLengths.Inches(space)}, {(separator ? "có đường kẻ" : "không kẻ")}";
            if (num != parameters.Count)
                return CheckResult.Fail($"Các đoạn đang ở {num} cột, cần {parameters.Count}.", yeuCau, actual);
            // Spacing is compared in twips. A null Spacing skips this test, and a null Separator
            // skips the line test below.
            if (parameters.Spacing != null && !NumberMatcher.Matches(WordLengths.Twips(parameters.Spacing), space, 15))
                return CheckResult.Fail($"Khoảng cách cột là {WordLengths.Inches(space)}, cần {parameters.Spacing}.", yeuCau, actual);
            if (parameters.Separator is { } wantSep && wantSep != separator)
                return CheckResult.Fail(wantSep ? "Chưa có đường kẻ giữa các cột." : "Không được có đường kẻ giữa các cột.", yeuCau, actual);
            // strict: vùng cột (= trọn section) không được chứa đoạn ngoài nhóm trỏ tới,
            // trừ đoạn tiêu đề của mục được tham số nêu.
            if (parameters.Exclusive)
            {
                // The heading of the named section, if there is one, may sit inside the column
                // region.
                var heading = parameters.Paragraphs.Section is { } title ? WordLocate.FindHeading(document, title) : null;
                // Scans the whole section, from its first to its last paragraph inclusive, for a
                // non-empty paragraph that is not a target.
                var other = document.Paragraphs.Skip(owner.FirstParagraph).Take(owner.LastParagraph - owner.FirstParagraph + 1)
                    .FirstOrDefault(p => !p.IsEmpty && !targets.Contains(p) && !ReferenceEquals(p, heading));
                if (other != null)
                    return CheckResult.Fail($"Các cột áp dụng cả cho đoạn khác (\"{SectionBreakAtCheck.Short(other.Text)}\").", yeuCau, actual);
            }
        }
        return CheckResult.Pass($"Các đoạn đã chia {parameters.Count} cột đúng yêu cầu.", yeuCau, yeuCau);
    }
}

internal static class OnOffText
{
    /// <summary>
    /// Only these three exact strings count as on; null or anything else, including "0", reads as
    /// off.
    /// </summary>
    public static bool OnOffValue(this string? value) => value is "1" or "true" or "on";
}
