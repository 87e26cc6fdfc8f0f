using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "comment_deleted")]
public sealed class CommentDeletedCheck : WordCheck<CommentDeletedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, CommentDeletedParameters parameters)
    {
        // Read before the target search so the content match below compares against all comments
        // left, whichever anchor they now have.
        var remaining = WordComments.All(context.Document);
        var found = WordComments.Find(context.Document, parameters.Comment);
        if (found.Count > 0)
            return CheckResult.Fail($"Vẫn còn {parameters.Comment}.", "đã xóa", $"còn {found.Count}");
        // Without a start file only the locator test applies.
        if (!context.HasStart) return CheckResult.Pass($"Đã xóa {parameters.Comment}.", "đã xóa", "đã xóa");
        var startComments = WordComments.All(context.Start);
        // Tìm bình luận mục tiêu trong tệp đề gốc, rồi so khớp bằng nội dung của nó.
        var target = WordComments.Find(context.Start, parameters.Comment);
        // A locator that matches nothing in the start file is a task-definition error, not a
        // candidate failure.
        if (target.Count == 0)
            throw new CheckErrorException($"Tệp đề gốc không có {parameters.Comment}.");
        // Nội dung của mục tiêu phải vắng mặt; khi cần giữ bình luận khác, số bình luận
        // còn lại không được ít hơn số bình luận khác trong tệp đề gốc.
        var targetStillPresent = target.Any(t => remaining.Any(r => r.Text == t.Text && r.Text.Length > 0));
        if (targetStillPresent)
            return CheckResult.Fail($"Nội dung của {parameters.Comment} vẫn còn trong tài liệu.", "đã xóa", "còn");
        // E.g. 5 comments at start, 1 target: at least 4 must remain when others are kept.
        var expectedOthers = startComments.Count - target.Count;
        if (parameters.KeepOthers && remaining.Count < expectedOthers)
            return CheckResult.Fail($"Đã xóa cả bình luận khác: còn {remaining.Count}/{expectedOthers}.", $"giữ {expectedOthers} bình luận khác", $"còn {remaining.Count}");
        return CheckResult.Pass($"Đã xóa {parameters.Comment}.", "đã xóa", "đã xóa");
    }
}
