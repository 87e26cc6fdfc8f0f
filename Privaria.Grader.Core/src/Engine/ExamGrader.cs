using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Checks;

namespace Privaria.Grader.Core.Engine;

/// <summary>Runs the checks of an exam package against extracted submissions.
/// Stateless: one grader instance serves every run, each run gets its own <see cref="DocumentCache"/>.
/// A check that cannot be evaluated because the exam or the engine fell short — an unknown
/// check type, a malformed parameter, a document the library cannot open — becomes an
/// <see cref="GradeStatus.Error"/> finding instead of aborting the run: one broken check
/// must not hide the rest of the paper's marks.</summary>
public sealed class ExamGrader
{
    public const string FileKey = "file";

    /// <summary>The check library every run uses unless told otherwise.</summary>
    public static ExamGrader Default { get; } = new(CheckRegistry.Default);

    public ExamGrader(CheckRegistry registry) => Registry = registry;

    public CheckRegistry Registry { get; }

    /// <summary>Grades every deliverable of a project.</summary>
    public ProjectResult GradeProject(ExamPackage package, string projectId, GradingInput input) =>
        Grade(package, projectId, input, taskId: null);

    /// <summary>Grades a single deliverable.</summary>
    public TaskResult GradeTask(ExamPackage package, string projectId, string taskId, GradingInput input) =>
        Grade(package, projectId, input, taskId).Tasks[0];

    private ProjectResult Grade(ExamPackage package, string projectId, GradingInput input, string? taskId)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(input);
        ExamProject project = package.Projects.FirstOrDefault(p => p.ProjectId == projectId)
            ?? throw new ArgumentException($"project '{projectId}' is not in exam '{package.ExamId}'", nameof(projectId));
        // Checks default to file index 0, so an empty work list would leave every check without a
        // document.
        if (input.WorkFiles.Count == 0)
            throw new ArgumentException("at least one work file is needed", nameof(input));
        // Start files are optional, but when given they are matched to work files by position, so
        // the counts must agree.
        if (input.StartFiles.Count != 0 && input.StartFiles.Count != input.WorkFiles.Count)
            throw new ArgumentException(
                $"{input.StartFiles.Count} start file(s) do not line up with {input.WorkFiles.Count} work file(s)",
                nameof(input));
        // Allocation is done over the whole package and up front, so a paper that cannot be scored
        // fails before any document is opened.
        ScoreAllocation allocation = ScoreAllocator.Allocate(package);
        if (!allocation.Succeeded)
            throw new ArgumentException($"exam '{package.ExamId}' cannot be scored: {allocation.Error}", nameof(package));
        IEnumerable<ExamTask> selected = project.Tasks.Where(t => taskId is null || t.TaskId == taskId);
        List<ExamTask> tasks = selected.ToList();
        if (tasks.Count == 0)
            throw new ArgumentException($"task '{taskId}' is not in project '{projectId}'", nameof(taskId));

        // One cache per run: documents opened by earlier tasks are reused by later ones and closed
        // together when the run ends.
        using var documents = new DocumentCache();
        List<TaskResult> results = tasks.Select(task =>
        {
            List<CheckResult> checks = task.Checks.Select(spec => Run(package.App, spec, input, documents)).ToList();
            // The indexer throws if the allocation has no entry for this task, which escapes the
            // per-check error handling.
            int score = allocation.Scores[new TaskRef(project.ProjectId, task.TaskId)];
            return new TaskResult(task.TaskId, TaskResult.Combine(checks.Select(c => c.Status)), checks, score);
        }).ToList();
        return new ProjectResult(project.ProjectId, results);
    }

    private CheckResult Run(ExamApp app, CheckSpec spec, GradingInput input, DocumentCache documents)
    {
        CheckResult result;
        try
        {
            result = Evaluate(app, spec, input, documents);
        }
        catch (CheckParameterException parameters)
        {
            // Parameter faults point at the exam, not the submission, so the message asks for the
            // paper to be corrected.
            result = CheckResult.Error($"Tham số của check không hợp lệ, cần sửa đề: {parameters.Message}");
        }
        catch (CheckErrorException grading)
        {
            result = CheckResult.Error(grading.Message);
        }
        catch (Opc.DocumentReadException unreadable)
        {
            // Word/Excel/PowerPoint rewrite the file while saving. A single attempt that lands
            // between reads says nothing about the file: mark the check an error so the student
            // saves again and every check is rerun on a stable document, instead of shipping
            // failures that a saved copy does not have.
            result = CheckResult.Error($"Không đọc được tệp để chấm ({unreadable.Message}). Hãy lưu lại tệp rồi chấm lại.");
        }
        catch (Exception failure)
        {
            // Any other exception becomes an error finding too, so the remaining checks still run.
            result = CheckResult.Error($"Lỗi khi chấm: {failure.GetType().Name}: {failure.Message}");
        }
        // Echo the declared type so a client can match a result to its spec without
        // re-walking the package by position.
        return result with { Type = spec.Type };
    }

    private CheckResult Evaluate(ExamApp app, CheckSpec spec, GradingInput input, DocumentCache documents)
    {
        if (!Registry.TryGet(app, spec.Type, out CheckDescriptor? descriptor))
            return CheckResult.Error($"Loại check '{spec.Type}' chưa có trong thư viện chấm {app}.");
        // The spec's own document is never mutated: the same spec object can be graded again.
        var parameters = (JsonObject)spec.Parameters.DeepClone();
        // The optional "file" parameter points a check at another document of its project;
        // absent, the check reads the first file.
        int fileIndex = SelectFile(parameters, input);
        // Checked after the file parameter is removed, so NeedsLive sees the same parameters the
        // check will run with.
        if (input.LiveSnapshot is null && descriptor.NeedsLive(parameters))
            return CheckResult.Error("Check này cần trạng thái Office lúc chấm (live snapshot) nhưng không có.");
        return descriptor.Run(new CheckContext(app, input, documents, fileIndex), parameters);
    }

    /// <summary>Reads and removes the <c>file</c> parameter, returning the index of the
    /// document to check. The value is a file name, matched by its base name against the
    /// project's start files, or the work files when there are none. Unset, the first file.</summary>
    private static int SelectFile(JsonObject parameters, GradingInput input)
    {
        // Removal also keeps "file" out of the parameters the check itself validates.
        if (!parameters.TryGetPropertyValue(FileKey, out JsonNode? node)) return 0;
        parameters.Remove(FileKey);
        if (node is not JsonValue value || !value.TryGetValue(out string? file) || string.IsNullOrWhiteSpace(file))
            throw new CheckParameterException($"'{FileKey}' must be a file name");
        // Names come from the start files when present, otherwise the work files; since both lists
        // line up by position, the index serves either list.
        IReadOnlyList<string> names = input.StartFiles.Count > 0 ? input.StartFiles : input.WorkFiles;
        List<string> candidates = names.Select(FileName).ToList();
        // Only base names are compared, case-insensitively, so two project files with the same
        // base name in different folders always resolve to the first.
        int index = candidates.FindIndex(n => string.Equals(n, FileName(file), StringComparison.OrdinalIgnoreCase));
        if (index < 0)
            throw new CheckParameterException(
                $"'{FileKey}' is '{file}', which is not one of the project files ({string.Join(", ", candidates)})");
        return index;
    }

    /// <summary>
    /// Both separators are accepted: "a\\b/c.docx" gives "c.docx"; a name without any separator is
    /// returned whole because LastIndexOf gives -1.
    /// </summary>
    private static string FileName(string path) => path[(path.Replace('\\', '/').LastIndexOf('/') + 1)..];
}
