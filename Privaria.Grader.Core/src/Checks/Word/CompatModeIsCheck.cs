using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Whether the document has left Compatibility Mode: its compatibility mode must be at least
/// the expected value.
/// </summary>
[Check(ExamApp.Word, "compat_mode_is")]
public sealed class CompatModeIsCheck : WordCheck<CompatModeIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, CompatModeIsParameters parameters)
    {
        // The comparison is at least, not equal, so any newer mode than expected also passes.
        var mode = context.Document.CompatibilityMode;
        return CheckResult.From(
            mode >= parameters.Mode,
            passMessage: "Tài liệu đã thoát chế độ tương thích.",
            failMessage: $"Tài liệu vẫn ở chế độ tương thích (compatibility mode {mode}).",
            expected: parameters.Mode.ToString(System.Globalization.CultureInfo.InvariantCulture),
            actual: mode.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
