using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

// OOXML has no separate "alt text" attribute: it lives in `wp:docPr/@descr`, which is what this
// check reads.
[Check(ExamApp.Word, "alt_text_equals")]
public sealed class AltTextEqualsCheck : WordCheck<AltTextEqualsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, AltTextEqualsParameters parameters)
    {
        // A missing description is treated as "", so it is reported as no alt text rather than
        // raising an error.
        var actual = WordLocate.Drawing(context.Document, parameters.Target).Description ?? "";
        // Matching options come from the parameters, so case or whitespace handling is set per
        // task.
        return CheckResult.From(TextMatcher.Matches(parameters.Text, actual, parameters),
            $"Alt text của {parameters.Target} đúng.",
            actual.Length == 0
                ? $"{parameters.Target} chưa có alt text."
                : $"Alt text của {parameters.Target} là \"{actual}\".",
            parameters.Text, actual);
    }
}
