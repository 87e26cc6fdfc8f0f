/*
 * Takes the numbers that WordLists.Numbers derives for the located paragraphs and compares them in
 * order with the expected sequence. The result reports both as comma-joined text.
 */
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "list_numbering_sequence")]
public sealed class ListNumberingSequenceCheck : WordCheck<ListNumberingSequenceParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ListNumberingSequenceParameters parameters)
    {
        var document = context.Document;
        var actual = WordLists.Numbers(document, WordLocate.Paragraphs(document, parameters.Paragraphs));
        var expected = string.Join(", ", parameters.Expected);
        var currentText = string.Join(", ", actual);
        // Passes only if counts and order match exactly; one extra or missing number fails.
        var result = actual.SequenceEqual(parameters.Expected);
        var pass = "Danh sách đánh số " + expected + ".";
        // An empty result shows a placeholder instead of blank text.
        return CheckResult.From(result, pass, $"Danh sách đang đánh số {(currentText.Length == 0 ? "(không có)" : currentText)}, cần {expected}.", expected, currentText);
    }
}
