using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Kiểm tra trích dẫn (trường CITATION) mang thẻ nguồn cho trước đã được chèn vào đoạn chỉ định.
/// </summary>
[Check(ExamApp.Word, "citation_placeholder")]
public sealed class CitationPlaceholderCheck : WordCheck<CitationPlaceholderParameters>
{
    /// <summary>
    /// Passes when a CITATION field whose argument equals the tag, ignoring case, starts in the
    /// located paragraph, and, unless the position is Anywhere, nothing follows it there.
    /// </summary>
    internal override CheckResult Grade(WordCheckContext context, CitationPlaceholderParameters parameters)
    {
        var view = context.Document;
        var paragraph = WordLocate.Paragraph(view, parameters.Paragraph);
        var citations = WordFields.All(view).Where(f => f.Kind == "CITATION").ToList();
        // Reference equality means only a field whose first paragraph is the very located
        // paragraph object counts; the tag must be the whole argument, not a substring.
        var found = citations
            .Where(f => ReferenceEquals(f.FirstParagraph, paragraph) &&
                        string.Equals(f.Argument, parameters.Tag, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The found value lists every citation argument in the document, not only those in this
        // paragraph, so the report shows where the tag went.
        string actual = citations.Count == 0 ? "không có trích dẫn" : string.Join(", ", citations.Select(c => c.Argument));
        if (found.Count == 0)
            return CheckResult.Fail(
                $"Chưa có trích dẫn \"{parameters.Tag}\" trong đoạn \"{SectionBreakAtCheck.Short(paragraph.Text)}\".",
                parameters.Tag, actual);
        // "Cuối đoạn": không còn văn bản nào sau trường trích dẫn, hoặc sau điều khiển
        // nội dung (SDT) bao quanh trường đó.
        bool atEnd = found.Any(c => c.TextAfter.Length == 0 || TextAfterControl(c, paragraph).Length == 0);
        return CheckResult.From(
            parameters.Position == LinkPosition.Anywhere || atEnd,
            $"Đã chèn trích dẫn \"{parameters.Tag}\".",
            $"Trích dẫn \"{parameters.Tag}\" chưa nằm ở cuối đoạn.",
            parameters.Tag, parameters.Tag);
    }

    /// <summary>
    /// Text after the nearest enclosing sdt; without one this is the field's own text after it.
    /// </summary>
    private static string TextAfterControl(WordField field, WordParagraph paragraph)
    {
        var control = field.Begin.Ancestors(WordNames.W + "sdt").FirstOrDefault();
        return control is null ? field.TextAfter : WordFields.TextAfter(paragraph, control);
    }
}
