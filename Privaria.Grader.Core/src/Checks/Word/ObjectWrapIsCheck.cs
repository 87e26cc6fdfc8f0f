/*
 * Grades whether the drawing picked by the target uses the required text wrapping. It converts the
 * requested wrap with WrapNames.Of and compares it with the drawing's Wrap value.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Kiểm wrap đúng yêu cầu (square, tight, behind, infront, topandbottom, inline) - đọc thẳng wp:wrap*.</summary>
[Check(ExamApp.Word, "object_wrap_is")]
public sealed class ObjectWrapIsCheck : WordCheck<ObjectWrapIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ObjectWrapIsParameters parameters)
    {
        var drawing = WordLocate.Drawing(context.Document, parameters.Target);
        // Converted to the same naming as drawing.Wrap so the plain equality below compares like
        // with like. That comparison is exact and case-sensitive.
        var expected = WrapNames.Of(parameters.Wrap);
        return CheckResult.From(
            drawing.Wrap == expected,
            $"{parameters.Target} đã wrap {expected}.",
            $"{parameters.Target} đang wrap {drawing.Wrap}, cần {expected}.", expected, drawing.Wrap);
    }
}
