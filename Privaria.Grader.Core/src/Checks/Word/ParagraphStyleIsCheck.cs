using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "paragraph_style_is")]
public sealed class ParagraphStyleIsCheck : WordCheck<ParagraphStyleIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ParagraphStyleIsParameters parameters)
    {
        WordParagraph paragraph = WordLocate.Paragraph(context.Document, parameters.Paragraph);
        // A paragraph whose style does not resolve (no styles part, no default paragraph style)
        // is in Word's Normal style, so it is reported as "Normal" and passes a required "Normal".
        string currentName = paragraph.Style?.Name ?? "Normal";

        return CheckResult.From(paragraph.Style?.Is(parameters.Style) ?? WordStyles.SameName(currentName, parameters.Style),
            $"Đoạn đã có style {parameters.Style}.",
            $"Đoạn đang có style {currentName}, cần {parameters.Style}.",
            parameters.Style, currentName);
    }
}
