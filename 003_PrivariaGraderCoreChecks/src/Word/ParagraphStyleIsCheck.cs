using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "paragraph_style_is")]
public sealed class ParagraphStyleIsCheck : WordCheck<ParagraphStyleIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ParagraphStyleIsParameters parameters)
    {
        WordParagraph paragraph = WordLocate.Paragraph(context.Document, parameters.Paragraph);
        // A paragraph with no explicit style is reported under the name "Normal", but that name is
        // used only for the message.
        string currentName = paragraph.Style?.Name ?? "Normal";

        // A paragraph without a style never passes, even when the required style is "Normal".
        return CheckResult.From(paragraph.Style?.Is(parameters.Style) ?? false,
            $"Đoạn đã có style {parameters.Style}.",
            $"Đoạn đang có style {currentName}, cần {parameters.Style}.",
            parameters.Style, currentName);
    }
}
