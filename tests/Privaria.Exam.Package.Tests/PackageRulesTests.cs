/*
 * Tests the rules beneath the loader. ScoreAllocator keeps explicit task scores and shares the
 * rest of the 1000-point maximum among the unscored tasks, or fails with a reason. PackageLayout
 * decides which relative paths are allowed and which files go to students. FileList and
 * LocalizedText read and write exam JSON in a particular way.
 */
using System.Text.Json;

namespace Privaria.Exam.Package.Tests;

public class ScoreAllocatorTests
{
    /// <summary>
    /// Builds a minimal Excel paper in code with one project "p". A null score leaves that task for
    /// the allocator.
    /// </summary>
    private static ExamPackage Paper(params (string Id, int? Score)[] tasks) => new()
    {
        ExamId = "e", App = ExamApp.Excel, Version = "1", Languages = ["en"],
        Projects =
        [
            new ExamProject
            {
                ProjectId = "p", Title = new LocalizedText(new Dictionary<string, string> { ["en"] = "P" }),
                StartFile = new FileList(["a.xlsx"]),
                Tasks = tasks.Select(t => new ExamTask
                {
                    TaskId = t.Id, Score = t.Score, Prompt = new LocalizedText(new Dictionary<string, string>()),
                    Checks = [new CheckSpec("x", [])]
                }).ToList()
            }
        ]
    };

    [Theory]
    [InlineData(new[] { -1, -1, -1 }, new[] { 334, 333, 333 })]
    [InlineData(new[] { 400, -1, -1 }, new[] { 400, 300, 300 })]
    [InlineData(new[] { -1, 250, -1, -1 }, new[] { 250, 250, 250, 250 })]
    [InlineData(new[] { 500, 500 }, new[] { 500, 500 })]
    [InlineData(new[] { 997, -1, -1, -1 }, new[] { 997, 1, 1, 1 })]
    public void Allocate_KeepsExplicitScoresAndSharesTheRest(int[] given, int[] expected)
    {
        // A score of -1 stands for "no score", because attribute arguments cannot hold an int?
        // null.
        var tasks = given.Select((s, i) => ("t" + i, s < 0 ? (int?)null : s)).ToArray();

        var allocation = ScoreAllocator.Allocate(Paper(tasks));

        Assert.True(allocation.Succeeded, allocation.Error);
        Assert.Equal(expected, tasks.Select(t => allocation.Scores[new TaskRef("p", t.Item1)]));
        // On success the scores always add up to exactly ExamPackage.MaxScore.
        Assert.Equal(ExamPackage.MaxScore, allocation.Scores.Values.Sum());
    }

    [Theory]
    [InlineData("", "no tasks")]
    [InlineData("t1=500 t2=400", "not 1000")]
    [InlineData("t1=900 t2=200 t3", "more than 1000")]
    [InlineData("t1=0 t2", "must be positive")]
    [InlineData("t1=-5 t2", "must be positive")]
    [InlineData("t1=998 t2 t3 t4", "2 points are left for 3 tasks")]
    [InlineData("t1 t1", "'p/t1' occurs more than once")]
    public void Allocate_ImpossibleScores_FailsWithAReasonAndNoScores(string spec, string reason)
    {
        var tasks = spec.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Split('=')).Select(p => (p[0], p.Length > 1 ? int.Parse(p[1]) : (int?)null)).ToArray();

        var allocation = ScoreAllocator.Allocate(Paper(tasks));

        Assert.False(allocation.Succeeded);
        Assert.Contains(reason, allocation.Error);
        // A failed allocation gives no scores at all, not a partial set.
        Assert.Empty(allocation.Scores);
    }
}

public class PackageLayoutTests
{
    /// <summary>
    /// Only forward-slash paths inside the package pass. Empty, rooted, backslash and drive paths
    /// fail, as do ".", ".." and empty segments and a trailing slash.
    /// </summary>
    [Theory]
    [InlineData("start.docx", true)]
    [InlineData("media/logo.png", true)]
    [InlineData("a/b/c.txt", true)]
    [InlineData("", false)]
    [InlineData("/etc/passwd", false)]
    [InlineData("media\\logo.png", false)]
    [InlineData("C:/x.docx", false)]
    [InlineData("../x.docx", false)]
    [InlineData("media/../x.docx", false)]
    [InlineData("./x.docx", false)]
    [InlineData("media//x.docx", false)]
    [InlineData("media/", false)]
    public void IsSafeRelativePath(string path, bool safe) =>
        Assert.Equal(safe, PackageLayout.IsSafeRelativePath(path));

    /// <summary>
    /// Only a root-level exam.json is kept from students, whatever its letter case; the same name
    /// in a subfolder is an ordinary file.
    /// </summary>
    [Theory]
    [InlineData("exam.json", false)]
    [InlineData("EXAM.JSON", false)]
    [InlineData("media/exam.json", true)]
    [InlineData("start.docx", true)]
    public void IsStudentFile_KeepsOnlyThePaperBack(string path, bool student) =>
        Assert.Equal(student, PackageLayout.IsStudentFile(path));
}

public class JsonShapeTests
{
    /// <summary>
    /// A FileList reads a string or an array. It writes a single entry as a plain string and any
    /// other count, including zero, as an array.
    /// </summary>
    [Theory]
    [InlineData("\"a.docx\"", new[] { "a.docx" }, "\"a.docx\"")]
    [InlineData("[\"a.docx\"]", new[] { "a.docx" }, "\"a.docx\"")]
    [InlineData("[\"a.docx\",\"b.docx\"]", new[] { "a.docx", "b.docx" }, "[\"a.docx\",\"b.docx\"]")]
    [InlineData("[]", new string[0], "[]")]
    public void FileList_ReadsAStringOrAList_AndWritesOneAsAString(string json, string[] paths, string written)
    {
        // The loader's options are copied without indentation so the written JSON can be compared
        // as an exact string.
        var options = new JsonSerializerOptions(ExamPackageLoader.JsonOptions) { WriteIndented = false };

        var list = JsonSerializer.Deserialize<FileList>(json, options)!;

        Assert.Equal(paths, list);
        Assert.Equal(written, JsonSerializer.Serialize(list, options));
    }

    [Fact]
    public void LocalizedText_BlankCountsAsMissing_AndNoOtherLanguageStandsIn()
    {
        var text = JsonSerializer.Deserialize<LocalizedText>("""{"vi":"Xin chào","en":" "}""", ExamPackageLoader.JsonOptions)!;

        // Has is case-sensitive on the language code and treats whitespace-only text as absent.
        Assert.Equal((true, false, false), (text.Has("vi"), text.Has("en"), text.Has("VI")));
        // Get still returns the raw blank text, and gives null for a language that is not present
        // rather than using another language.
        Assert.Equal((" ", null), (text.Get("en"), text.Get("fr")));
    }
}
