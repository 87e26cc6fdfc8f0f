/*
 * Tests ExamPackageLoader.Load against a temporary folder from PackageFolder, which writes a valid
 * two-language Word exam unless a callback edits the parsed JSON before it is saved. Faults fall
 * into two kinds. A structure fault means exam.json has the wrong shape or cannot be read, and the
 * load gives no package. A content fault means a rule between values or files is broken, and the
 * load still gives a package but marks it not valid. Each diagnostic carries a path written from
 * the root "$", such as "$.projects[0].tasks[1].prompt".
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package.Diagnostics;

namespace Privaria.Exam.Package.Tests;

public class ExamPackageLoaderTests
{
    [Fact]
    public void Load_ValidFolder_GivesThePackageWithoutDiagnostics()
    {
        // With no callback, the folder holds the unchanged ValidExam plus start.docx, data.xlsx
        // and media/logo.png, so every file the exam names exists.
        using var folder = new PackageFolder();

        var result = ExamPackageLoader.Load(folder.Dir);

        Assert.Empty(result.Diagnostics);
        Assert.True(result.IsValid);
        var package = result.Package!;
        Assert.Equal(ExamApp.Word, package.App);
        // ValidExam sets no pass score, so the package must carry ExamPackage.DefaultPassScore.
        Assert.Equal(ExamPackage.DefaultPassScore, package.PassScore);
        // The JSON value "pictures" has to come back as the enum member ResourceFolder.Pictures.
        Assert.Equal(ResourceFolder.Pictures, package.Projects[0].Resources[0].InstallTo);
        Assert.Equal("doc_property_equals", package.Projects[0].Tasks[0].Checks[0].Type);
        // A check's own keys other than "type" end up in Parameters, so "value" reads back as "X".
        Assert.Equal("X", package.Projects[0].Tasks[0].Checks[0].Parameters["value"]!.GetValue<string>());
        // The "type" key is moved into Check.Type and is not kept as a parameter.
        Assert.False(package.Projects[0].Tasks[0].Checks[0].Parameters.ContainsKey("type"));
    }

    /// <summary>
    /// Each case pairs a fault, made by the switch below, with one path that must appear among the
    /// diagnostics.
    /// </summary>
    public static TheoryData<string, string> StructureCases => new()
    {
        { "no projectId", "$.projects[0]" },
        { "check without type", "$.projects[0].tasks[0].checks[0]" },
        { "unknown app", "$.app" },
        { "numeric version", "$.version" },
        { "start file a number", "$.projects[0].startFile" },
        { "title a string", "$.projects[0].title" },
        { "unknown installTo", "$.projects[0].resources[0].installTo" },
    };

    [Theory]
    [MemberData(nameof(StructureCases))]
    public void Load_MisshapenDocument_GivesStructureDiagnosticsAndNoPackage(string fault, string path)
    {
        using var folder = new PackageFolder(exam =>
        {
            switch (fault)
            {
                case "no projectId": PackageFolder.Project(exam).Remove("projectId"); break;
                case "check without type": PackageFolder.Task(exam, 0)["checks"]![0]!.AsObject().Remove("type"); break;
                // "Writer" is not a known app.
                case "unknown app": exam["app"] = "Writer"; break;
                // The version must be a JSON string; the valid exam has "1".
                case "numeric version": exam["version"] = 1; break;
                // startFile may be a string or a list of strings, so a number is a shape fault.
                case "start file a number": PackageFolder.Project(exam)["startFile"] = 3; break;
                // A title must be an object keyed by language, not a plain string.
                case "title a string": PackageFolder.Project(exam)["title"] = "Project 1"; break;
                case "unknown installTo": PackageFolder.Project(exam)["resources"]![0]!["installTo"] = "desktop"; break;
            }
        });

        var result = ExamPackageLoader.Load(folder.Dir);

        Assert.Null(result.Package);
        Assert.True(result.HasStructureErrors);
        Assert.All(result.Diagnostics, d => Assert.Equal(DiagnosticKind.Structure, d.Kind));
        Assert.Contains(result.Diagnostics, d => d.Path == path);
    }

    /// <summary>
    /// Two separate faults in one document must both be reported, rather than the loader stopping
    /// at the first.
    /// </summary>
    [Fact]
    public void Load_SeveralShapeFaults_AreAllReported()
    {
        using var folder = new PackageFolder(exam =>
        {
            // The missing "languages" key is reported at "$" because it belongs to the root
            // object.
            exam.Remove("languages");
            PackageFolder.Task(exam, 1)["prompt"] = 7;
        });

        // The paths are sorted before the comparison, so the order in which the loader reports
        // them does not matter.
        var paths = ExamPackageLoader.Load(folder.Dir).Diagnostics.Select(d => d.Path).ToList();

        // Only the faults: the valid string startFile adds nothing.
        Assert.Equal(["$", "$.projects[0].tasks[1].prompt"], paths.Order());
    }

    /// <summary>
    /// A null text means exam.json is deleted; any other text replaces its contents.
    /// </summary>
    [Theory]
    [InlineData(null, "exam.json not found")]
    [InlineData("{ not json", "invalid JSON")]
    public void Load_MissingOrBrokenExamJson_IsAStructureDiagnosticAtTheRoot(string? text, string message)
    {
        using var folder = new PackageFolder();
        var file = Path.Combine(folder.Dir, "exam.json");
        if (text is null) File.Delete(file);
        else File.WriteAllText(file, text);

        // An unreadable or missing exam.json must give exactly one diagnostic, not one for each
        // field that cannot be read.
        var diagnostic = Assert.Single(ExamPackageLoader.Load(folder.Dir).Diagnostics);

        Assert.Equal((DiagnosticKind.Structure, "$"), (diagnostic.Kind, diagnostic.Path));
        Assert.Contains(message, diagnostic.Message);
    }

    /// <summary>
    /// Each case gives a fault, the path of the diagnostic and a piece of its message.
    /// </summary>
    public static TheoryData<string, string, string> ContentCases => new()
    {
        { "duplicate task id", "$.projects[0].tasks[1].taskId", "duplicate taskId 't1'" },
        { "duplicate project id", "$.projects[1].projectId", "duplicate projectId 'p1'" },
        { "title in an unlisted language", "$.projects[0].title.fr", "not in languages" },
        { "prompt without en", "$.projects[0].tasks[0].prompt.en", "missing text for language 'en'" },
        { "blank prompt", "$.projects[0].tasks[0].prompt.vi", "missing text for language 'vi'" },
        { "hint in an unlisted language", "$.projects[0].tasks[0].hint.de", "not in languages" },
        { "start file missing", "$.projects[0].startFile", "file 'gone.docx' not found" },
        { "second start file missing", "$.projects[0].startFile[1]", "file 'gone.docx' not found" },
        { "start file of another app", "$.projects[0].startFile", "is not a Word file" },
        { "start file outside the package", "$.projects[0].startFile", "must be a relative path" },
        { "start file is exam.json", "$.projects[0].startFile", "authoring file" },
        { "start file for an unlisted language", "$.projects[0].startFileByLanguage.fr", "language 'fr' is not in languages" },
        { "resource missing", "$.projects[0].resources[0].path", "file 'media/none.png' not found" },
        { "task without checks", "$.projects[0].tasks[0].checks", "at least one check" },
        { "scores over the maximum", "$.projects", "more than 1000" },
    };

    [Theory]
    [MemberData(nameof(ContentCases))]
    public void Load_RuleBroken_GivesContentDiagnosticAndStillThePackage(string fault, string path, string message)
    {
        using var folder = new PackageFolder(exam =>
        {
            var project = PackageFolder.Project(exam);
            var task = PackageFolder.Task(exam, 0);
            switch (fault)
            {
                case "duplicate task id": PackageFolder.Task(exam, 1)["taskId"] = "t1"; break;
                case "duplicate project id":
                    // The copied project keeps projectId "p1". Its tasks are renamed t3 and t4 so
                    // that the project id is the only collision.
                    var copy = project.DeepClone();
                    copy["tasks"]![0]!["taskId"] = "t3";
                    copy["tasks"]![1]!["taskId"] = "t4";
                    exam["projects"]!.AsArray().Add(copy);
                    break;
                case "title in an unlisted language": project["title"]!["fr"] = "Projet 1"; break;
                case "prompt without en": task["prompt"]!.AsObject().Remove("en"); break;
                // A whitespace-only prompt counts as missing, the same as an absent one.
                case "blank prompt": task["prompt"]!["vi"] = "  "; break;
                case "hint in an unlisted language": task["hint"] = new JsonObject { ["de"] = "Tipp" }; break;
                case "start file missing": project["startFile"] = "gone.docx"; break;
                case "second start file missing": project["startFile"] = new JsonArray("start.docx", "gone.docx"); break;
                // data.xlsx exists in the folder, but it is not a Word file, so a Word exam cannot
                // start from it.
                case "start file of another app": project["startFile"] = "data.xlsx"; break;
                case "start file outside the package": project["startFile"] = "../start.docx"; break;
                case "start file is exam.json": project["startFile"] = "exam.json"; break;
                case "start file for an unlisted language": project["startFileByLanguage"] = new JsonObject { ["fr"] = "start.docx" }; break;
                case "resource missing": project["resources"]![0]!["path"] = "media/none.png"; break;
                case "task without checks": task["checks"] = new JsonArray(); break;
                // t1 gets 700, and t2 already has 400, so the explicit scores total 1100. That is
                // over the 1000 maximum and is reported at "$.projects".
                case "scores over the maximum": task["score"] = 700; break;
            }
        });

        var result = ExamPackageLoader.Load(folder.Dir);

        // Content faults still give a package, but IsValid is false and HasStructureErrors stays
        // false.
        Assert.NotNull(result.Package);
        Assert.False(result.IsValid);
        Assert.False(result.HasStructureErrors);
        Assert.All(result.Diagnostics, d => Assert.Equal(DiagnosticKind.Content, d.Kind));
        // A duplicate task id also leaves its score ambiguous; every other fault gives one diagnostic.
        Assert.Equal(fault == "duplicate task id" ? 2 : 1, result.Diagnostics.Count);
        Assert.Contains(result.Diagnostics, d => d.Path == path && d.Message.Contains(message));
    }

    [Fact]
    public void Load_OptionalTextAndPerLanguageStartFiles_AreAccepted()
    {
        using var folder = new PackageFolder(exam =>
        {
            var project = PackageFolder.Project(exam);
            // The intro and hints are optional, so one language is enough for them.
            project["intro"] = new JsonObject { ["vi"] = "Giới thiệu" };
            // For English, startFileByLanguage supplies a two-file list; media/en.docx is written
            // just below, so both files exist.
            project["startFileByLanguage"] = new JsonObject { ["en"] = new JsonArray("start.docx", "media/en.docx") };
            PackageFolder.Task(exam, 0)["hint"] = new JsonObject { ["en"] = "Use File > Info" };
        });
        folder.Write("media/en.docx", "docx");

        var result = ExamPackageLoader.Load(folder.Dir);

        Assert.Empty(result.Diagnostics);
        var project = result.Package!.Projects[0];
        // Vietnamese has no per-language entry, so it falls back to the project's startFile.
        Assert.Equal(["start.docx"], project.StartFilesFor("vi"));
        Assert.Equal(["start.docx", "media/en.docx"], project.StartFilesFor("en"));
        // AllStartFiles lists start.docx only once, although both startFile and the English list
        // name it.
        Assert.Equal(["start.docx", "media/en.docx"], project.AllStartFiles());
    }
}
