namespace Privaria.Exam.Package;

/// <summary>
/// Gives every task its full score so that the paper totals <see cref="ExamPackage.MaxScore"/>:
/// explicit scores are kept and the rest is shared out evenly over the unscored tasks in document
/// order, the remainder going one point each to the first of them.
/// </summary>
public static class ScoreAllocator
{
    public static ScoreAllocation Allocate(ExamPackage package)
    {
        var tasks = package.AllTasks().Select(pt => (Ref: new TaskRef(pt.Project.ProjectId, pt.Task.TaskId), pt.Task.Score)).ToList();
        if (tasks.Count == 0) return ScoreAllocation.Failed("the paper has no tasks");
        var duplicate = tasks.GroupBy(t => t.Ref).FirstOrDefault(g => g.Count() > 1);
        if (duplicate is not null) return ScoreAllocation.Failed($"task '{duplicate.Key}' occurs more than once, so its score is ambiguous");
        var invalid = tasks.FirstOrDefault(t => t.Score <= 0);
        if (invalid.Score is not null) return ScoreAllocation.Failed($"task '{invalid.Ref}' has score {invalid.Score}; a score must be positive");

        var explicitTotal = tasks.Sum(t => t.Score ?? 0);
        var unscored = tasks.Where(t => t.Score is null).ToList();
        var left = ExamPackage.MaxScore - explicitTotal;
        if (left < 0)
            return ScoreAllocation.Failed($"the task scores total {explicitTotal}, more than {ExamPackage.MaxScore}");
        if (unscored.Count == 0 && left != 0)
            return ScoreAllocation.Failed($"the task scores total {explicitTotal}, not {ExamPackage.MaxScore}");
        if (left < unscored.Count)
            return ScoreAllocation.Failed($"{left} points are left for {unscored.Count} tasks without a score; each needs at least 1");

        var scores = new Dictionary<TaskRef, int>();
        var share = unscored.Count == 0 ? 0 : left / unscored.Count;
        var remainder = unscored.Count == 0 ? 0 : left % unscored.Count;
        foreach (var (taskRef, score) in tasks)
            scores[taskRef] = score ?? share + (remainder-- > 0 ? 1 : 0);
        return new ScoreAllocation(scores, null);
    }
}
