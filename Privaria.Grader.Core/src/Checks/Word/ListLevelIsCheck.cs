/*
 * Checks that one paragraph's list level equals a requested level. The requested level is 1-based
 * and the stored level is 0-based.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "list_level_is")]
public sealed class ListLevelIsCheck : WordCheck<ListLevelIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ListLevelIsParameters parameters)
    {
        var paragraph = WordLocate.Paragraph(context.Document, parameters.Paragraph);
        // Shown 1-based, so stored level 0 reads "1".
        var actual = paragraph.List is null ? "không phải danh sách" : (paragraph.List.Level + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        // A non-list paragraph gives null, which never equals an int, so it fails.
        return CheckResult.From(paragraph.List?.Level == parameters.Level - 1,
            $"Mục danh sách ở Level {parameters.Level}.",
            "Mục danh sách đang ở Level " + actual + ".",
            parameters.Level.ToString(System.Globalization.CultureInfo.InvariantCulture), actual);
    }
}
