/*
 * Grades whether the target drawing's textbox text matches the required text. It normalises the
 * text with TextMatcher and compares it through TextMatcher.Matches, passing the parameters along.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Nội dung hộp văn bản khớp - <see cref="DrawingTarget.Textbox"/>.</summary>
[Check(ExamApp.Word, "textbox_text_equals")]
public sealed class TextboxTextEqualsCheck : WordCheck<TextboxTextEqualsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TextboxTextEqualsParameters parameters)
    {
        // This normalised text is also what the fail message and actual value show, and a
        // zero-length result gets the "still empty" message.
        var actual = TextMatcher.Normalize(WordLocate.Drawing(context.Document, parameters.Target).TextboxText);
        return CheckResult.From(
            TextMatcher.Matches(parameters.Text, actual, parameters),
            "Hộp văn bản có nội dung đúng.",
            actual.Length == 0 ? "Hộp văn bản vẫn trống." : $"Hộp văn bản chứa \"{actual}\".", parameters.Text, actual);
    }
}
