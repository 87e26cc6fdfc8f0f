/*
 * Passes when every comment matched by the locator is marked resolved. It fails outright when
 * nothing matches, since the comment may have been deleted instead.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "comment_resolved")]
public sealed class CommentResolvedCheck : WordCheck<CommentResolvedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, CommentResolvedParameters parameters)
    {
        var comments = WordComments.Find(context.Document, parameters.Comment);
        if (comments.Count == 0)
            return CheckResult.Fail($"Không còn {parameters.Comment} (có thể đã bị xóa thay vì resolve).", "đã resolve", "không có bình luận");
        // The failure message quotes the first still-open comment's text. The empty fallback
        // applies only in the pass case, when no comment is open.
        var open = comments.Where(c => !c.Resolved).ToList();
        return CheckResult.From(open.Count == 0,
            $"Đã resolve {parameters.Comment}.",
            $"Chưa resolve {parameters.Comment} (\"{SectionBreakAtCheck.Short(open.FirstOrDefault()?.Text ?? "")}\").",
            "đã resolve", open.Count == 0 ? "đã resolve" : "chưa resolve");
    }
}
