using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Kiểm tra alt text (mô tả hình bằng văn bản, thuộc tính "descr" của
/// cNvPr) của shape hình ảnh trên slide.</summary>
[Check(ExamApp.PowerPoint, "picture_alt_text_equals")]
internal sealed class PictureAltTextCheck : PptCheck<PictureAltTextParameters>
{
    protected override CheckResult Grade(PptContext context, PictureAltTextParameters parameters)
    {
        var shape = context.Shape(context.Slide(parameters.Slide), parameters.Shape);
        // An empty alt text is reported with its own message rather than as an empty quoted
        // string.
        bool ok = TextMatcher.Matches(parameters.Text, shape.AltText, parameters);
        return CheckResult.From(ok, "Alt text đúng yêu cầu.",
            shape.AltText.Length == 0 ? "Hình chưa có alt text." : $"Alt text của hình là \"{shape.AltText}\".",
            parameters.Text, shape.AltText);
    }
}
