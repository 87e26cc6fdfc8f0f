/*
 * Grades the outline colour of the target picture. It takes the first colour element under the
 * first pic:spPr's a:ln/a:solidFill and resolves both that colour and the expected one against the
 * document theme. It passes when ColorMatcher.Matches accepts the pair with tolerance 4.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Viền ảnh đúng màu (PictureBorderColor): <c>pic:spPr/a:ln/a:solidFill</c>, tint trong ngưỡng.</summary>
[Check(ExamApp.Word, "picture_border_color")]
public sealed class PictureBorderColorCheck : WordCheck<PictureBorderColorParameters>
{
    internal override CheckResult Grade(WordCheckContext context, PictureBorderColorParameters parameters)
    {
        var doc = context.Document;
        var fill = WordLocate.Drawing(doc, parameters.Target).GraphicData
            ?.Descendants(WordNames.Pic + "spPr").FirstOrDefault()
            ?.Element(WordNames.A + "ln")?.Element(WordNames.A + "solidFill")
            ?.Elements().FirstOrDefault();
        // Null when any step of the path is missing, such as a picture with no solid line fill,
        // and that case takes the "no border" fail message.
        var actual = fill is null ? null : ColorMatcher.ResolveDrawingColor(fill, doc.Theme);
        // Requires the parameter colour to resolve against the theme, because Value is read
        // without a null check.
        var want = parameters.Color.Resolve(doc.Theme)!.Value;
        var passed = actual is { } a && ColorMatcher.Matches(want, a, 4);

        return CheckResult.From(passed,
            $"Viền ảnh màu {parameters.Color}.",
            actual is null ? "Ảnh chưa có viền màu." : $"Viền ảnh màu {actual}, cần {parameters.Color} ({want}).",
            want.ToString(), actual?.ToString() ?? "không có");
    }
}
