/*
 * Tests ExamGrader on a one-project exam package built from inline JSON, graded against minimal
 * .docx files written into a per-test temporary folder. Most tasks use doc_property_equals checks
 * on the document title. Each test grades through GradeProject or GradeTask and asserts statuses,
 * points, expected and actual values, and the Vietnamese error messages. The test-only check types
 * declared at the end are registered by scanning this assembly with CheckRegistry.FromAssemblies.
 * This lets the live-snapshot rules be driven both by a check attribute and by a check's
 * parameters.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Checks;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;

namespace Privaria.Grader.Core.Tests.Core;

public sealed class GraderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test writes into its own folder, and
    /// Dispose deletes that folder afterwards.
    /// </summary>
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    /// <summary>A one-project package from the tasks' JSON; scores come from ScoreAllocator.</summary>
    internal static ExamPackage Package(ExamApp app, string tasksJson, string startFiles = "\"a.docx\"") =>
        JsonSerializer.Deserialize<ExamPackage>(
            $$"""
            {"examId":"e1","app":"{{JsonSerializer.Serialize(app).Trim('"')}}","version":"1","languages":["vi"],
             "projects":[{"projectId":"p1","title":{"vi":"P"},"startFile":{{startFiles}},"tasks":{{tasksJson}}}]}
            """, ExamPackageLoader.JsonOptions)!;

    /// <summary>
    /// The checks are raw JSON fragments joined with commas into the task's checks array.
    /// </summary>
    private static string Task(string id, params string[] checks) =>
        $$"""{"taskId":"{{id}}","prompt":{"vi":"T"},"checks":[{{string.Join(",", checks)}}]}""";

    /// <summary>
    /// The value is interpolated without escaping, so callers pass plain titles with no quotes or
    /// backslashes.
    /// </summary>
    private static string Title(string value) =>
        $$"""{"type":"doc_property_equals","prop":"title","value":"{{value}}"}""";

    /// <summary>
    /// Writes a minimal Word file whose core properties carry the given title and returns its path.
    /// </summary>
    private string Doc(string name, string title) =>
        OoxmlBuilder.Minimal(temp.File(name), ExamApp.Word, OoxmlBuilder.CoreProperties($"<dc:title>{title}</dc:title>"));

    [Fact]
    public void GradeProject_scores_each_task_from_the_allocation()
    {
        // t1 matches the title, t2 does not, and t3 mixes one passing and one failing check, which
        // the assertions show is enough to fail the task.
        string doc = Doc("a.docx", "Báo cáo");
        ExamPackage package = Package(ExamApp.Word,
            $"[{Task("t1", Title("Báo cáo"))},{Task("t2", Title("Khác"))},{Task("t3", Title("Báo cáo"), Title("Khác"))}]");

        ProjectResult result = ExamGrader.Default.GradeProject(package, "p1", new GradingInput { WorkFiles = [doc], OutputDir = "" });

        // Per-task maxima come from ScoreAllocator rather than fixed numbers, so the test keeps
        // holding if the allocation rule changes.
        var scores = ScoreAllocator.Allocate(package).Scores;
        Assert.Equal([GradeStatus.Pass, GradeStatus.Fail, GradeStatus.Fail], result.Tasks.Select(t => t.Status));
        Assert.Equal(result.Tasks.Select(t => scores[new TaskRef("p1", t.TaskId)]), result.Tasks.Select(t => t.MaxPoints));
        Assert.Equal(ExamPackage.MaxScore, result.MaxPoints);
        // Only t1 passes, so the project earns exactly t1's share; failed tasks add nothing.
        Assert.Equal(scores[new TaskRef("p1", "t1")], result.Points);
        Assert.All(result.Tasks.SelectMany(t => t.Checks), c => Assert.Equal("doc_property_equals", c.Type));
        // For a failing check, Expected is the check's value and Actual is the title read from the
        // document.
        Assert.Equal("Khác", result.Tasks[1].Checks[0].Expected);
        Assert.Equal("Báo cáo", result.Tasks[1].Checks[0].Actual);
    }

    [Fact]
    public void GradeTask_grades_only_the_named_task()
    {
        string doc = Doc("a.docx", "X");
        ExamPackage package = Package(ExamApp.Word, $"[{Task("t1", Title("Y"))},{Task("t2", Title("X"))}]");

        TaskResult result = ExamGrader.Default.GradeTask(package, "p1", "t2", new GradingInput { WorkFiles = [doc], OutputDir = "" });

        // In this two-task package t2 is allocated 500 points. An unknown task id throws instead
        // of returning a result.
        Assert.Equal(("t2", GradeStatus.Pass, 500), (result.TaskId, result.Status, result.MaxPoints));
        Assert.Throws<ArgumentException>(() =>
            ExamGrader.Default.GradeTask(package, "p1", "t9", new GradingInput { WorkFiles = [doc], OutputDir = "" }));
    }

    /// <summary>
    /// Each row pairs a check that cannot run with the start of its message. StartsWith is used
    /// because the property-list case continues with the list of valid names.
    /// </summary>
    public static TheoryData<string, string> ErrorCases => new()
    {
        { """{"type":"no_such_check"}""", "Loại check 'no_such_check' chưa có trong thư viện chấm Word." },
        { """{"type":"doc_property_equals","prop":"colour","value":"x"}""",
            "Tham số của check không hợp lệ, cần sửa đề: prop 'colour' is not a document property; use one of " },
        { """{"type":"doc_property_equals","prop":"title","value":"x","file":"missing.docx"}""",
            "Tham số của check không hợp lệ, cần sửa đề: 'file' is 'missing.docx', which is not one of the project files (a.docx, b.docx)" },
        { """{"type":"doc_property_equals","prop":"title","value":"x","file":3}""",
            "Tham số của check không hợp lệ, cần sửa đề: 'file' must be a file name" },
    };

    [Theory]
    [MemberData(nameof(ErrorCases))]
    public void A_check_that_cannot_run_is_an_error_and_the_rest_still_grade(string check, string messageStart)
    {
        string a = Doc("a.docx", "X"), b = Doc("b.docx", "Y");
        // The bad check comes first and a passing Title("X") second. The start files sit under
        // "in/", yet the expected message lists only their base names.
        ExamPackage package = Package(ExamApp.Word, $"[{Task("t1", check, Title("X"))}]", "[\"in/a.docx\",\"in/b.docx\"]");

        TaskResult result = ExamGrader.Default.GradeTask(package, "p1", "t1", new GradingInput { WorkFiles = [a, b], OutputDir = "" });

        // One erroring check makes the whole task Error with zero points, while the other check is
        // still evaluated and passes.
        Assert.Equal(GradeStatus.Error, result.Status);
        Assert.Equal(GradeStatus.Error, result.Checks[0].Status);
        Assert.StartsWith(messageStart, result.Checks[0].Message);
        Assert.Equal(GradeStatus.Pass, result.Checks[1].Status);
        Assert.Equal(0, result.Points);
    }

    [Fact]
    public void An_unreadable_document_is_an_error_asking_to_save_again()
    {
        string bad = temp.File("a.docx");
        // A text file with a .docx name cannot be opened as a zip package. Only the message's
        // prefix and suffix are pinned, so the detail between them may vary.
        File.WriteAllText(bad, "not a zip");
        ExamPackage package = Package(ExamApp.Word, $"[{Task("t1", Title("X"))}]");

        TaskResult result = ExamGrader.Default.GradeTask(package, "p1", "t1", new GradingInput { WorkFiles = [bad], OutputDir = "" });

        Assert.Equal(GradeStatus.Error, result.Status);
        Assert.StartsWith("Không đọc được tệp để chấm (", result.Checks[0].Message);
        Assert.EndsWith("Hãy lưu lại tệp rồi chấm lại.", result.Checks[0].Message);
    }

    [Theory]
    [InlineData("a.docx", GradeStatus.Fail)]
    [InlineData("B.DOCX", GradeStatus.Pass)]
    [InlineData("other\\b.docx", GradeStatus.Pass)]
    public void The_file_parameter_picks_the_project_document_by_base_name(string file, GradeStatus expected)
    {
        // Work files carry different names from the start files. The file parameter is matched
        // against the start file names, with work-a paired to start/a.docx and work-b to
        // start/b.docx.
        string a = Doc("work-a.docx", "X"), b = Doc("work-b.docx", "Y");
        var check = new JsonObject { ["type"] = "doc_property_equals", ["prop"] = "title", ["value"] = "Y", ["file"] = file };
        ExamPackage package = Package(ExamApp.Word, $"[{Task("t1", check.ToJsonString())}]");

        TaskResult result = ExamGrader.Default.GradeTask(package, "p1", "t1",
            new GradingInput { WorkFiles = [a, b], StartFiles = ["start/a.docx", "start/b.docx"], OutputDir = "" });

        // "a.docx" selects the document titled X, so the check for Y fails. "B.DOCX" and
        // "other\\b.docx" reach b.docx because case and folder are ignored.
        Assert.Equal(expected, result.Status);
    }

    [Fact]
    public void Without_start_files_the_file_parameter_matches_work_file_names()
    {
        // With no StartFiles given, the work files' own names serve as the project file names, so
        // "b.docx" resolves even though the package declares only a.docx.
        string a = Doc("a.docx", "X"), b = Doc("b.docx", "Y");
        ExamPackage package = Package(ExamApp.Word,
            $$"""[{{Task("t1", """{"type":"doc_property_equals","prop":"title","value":"Y","file":"b.docx"}""")}}]""");

        TaskResult result = ExamGrader.Default.GradeTask(package, "p1", "t1", new GradingInput { WorkFiles = [a, b], OutputDir = "" });

        Assert.Equal(GradeStatus.Pass, result.Status);
    }

    [Theory]
    [InlineData("""{"type":"test_live"}""", true)]
    [InlineData("""{"type":"test_maybe_live","live":true}""", true)]
    [InlineData("""{"type":"test_maybe_live","live":false}""", false)]
    public void A_check_needing_a_live_snapshot_without_one_is_an_error(string check, bool error)
    {
        string doc = Doc("a.docx", "X");
        // A registry built from this test assembly picks up test_live and test_maybe_live declared
        // below.
        var grader = new ExamGrader(CheckRegistry.FromAssemblies(typeof(GraderTests).Assembly));
        ExamPackage package = Package(ExamApp.Word, $"[{Task("t1", check)}]");

        TaskResult without = grader.GradeTask(package, "p1", "t1", new GradingInput { WorkFiles = [doc], OutputDir = "" });
        TaskResult with = grader.GradeTask(package, "p1", "t1",
            new GradingInput { WorkFiles = [doc], OutputDir = "", LiveSnapshot = new LiveSnapshot { CapturedAt = DateTimeOffset.UnixEpoch } });

        // test_live always requires a snapshot through its attribute. test_maybe_live requires one
        // only when its "live" parameter is true, so "live":false passes even without a snapshot.
        Assert.Equal(error ? GradeStatus.Error : GradeStatus.Pass, without.Status);
        if (error)
            Assert.Equal("Check này cần trạng thái Office lúc chấm (live snapshot) nhưng không có.", without.Checks[0].Message);
        Assert.Equal(GradeStatus.Pass, with.Status);
    }

    [Fact]
    public void NeedsLive_reports_bad_parameters_as_CheckParameterException()
    {
        var registry = CheckRegistry.FromAssemblies(typeof(GraderTests).Assembly);
        Assert.True(registry.TryGet(ExamApp.Word, "test_maybe_live", out CheckDescriptor descriptor));

        // NeedsLive binds the parameters first, so an unknown key ("x") or a failed validation
        // surfaces as CheckParameterException before any live decision.
        var unknownKey = Assert.Throws<CheckParameterException>(() => descriptor.NeedsLive(new JsonObject { ["live"] = true, ["x"] = 1 }));
        var invalid = Assert.Throws<CheckParameterException>(() => descriptor.NeedsLive(new JsonObject { ["live"] = true, ["bad"] = true }));

        Assert.Contains("x", unknownKey.Message);
        // The messages returned by Validate are joined with "; " into one exception message.
        Assert.Equal("bad is set; bad again", invalid.Message);
    }
}

/// <summary>Parameters of the test checks: "live" asks for a snapshot; "bad" fails validation twice.</summary>
public sealed record MaybeLiveParameters : ILiveDependentParameters, IValidatableParameters
{
    public bool Live { get; init; }
    public bool Bad { get; init; }
    /// <summary>
    /// Implements ILiveDependentParameters, letting the parameter value rather than the attribute
    /// decide whether a snapshot is needed.
    /// </summary>
    public bool RequiresLive => Live;

    /// <summary>
    /// Returns two messages so the test can observe how multiple validation errors are joined.
    /// </summary>
    public IEnumerable<string> Validate() => Bad ? ["bad is set", "bad again"] : [];
}

[Check(ExamApp.Word, "test_live", RequiresLive = true)]
public sealed class LiveTestCheck : ICheck<NoParameters>
{
    /// <summary>
    /// Reports the snapshot's text, which is only reached when a snapshot was supplied.
    /// </summary>
    public CheckResult Evaluate(CheckContext context, NoParameters parameters) => CheckResult.Pass(context.Live.ToString());
}

[Check(ExamApp.Word, "test_maybe_live")]
public sealed class MaybeLiveTestCheck : ICheck<MaybeLiveParameters>
{
    public CheckResult Evaluate(CheckContext context, MaybeLiveParameters parameters) =>
        CheckResult.Pass(parameters.Live ? context.Live.ToString() : "ok");
}
