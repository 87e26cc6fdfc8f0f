/*
 * A disposable temporary package folder for the package tests. The constructor parses ValidExam,
 * lets an optional callback change the JSON tree, writes it as exam.json and adds the three files
 * the exam names. Project and Task reach into the first project of a parsed exam for those
 * callbacks. Write adds extra files, and Dispose deletes the whole folder.
 */
using System.Text.Json.Nodes;

namespace Privaria.Exam.Package.Tests;

/// <summary>A package folder in a temp directory: a valid two-language Word paper unless a test changes it.</summary>
internal sealed class PackageFolder : IDisposable
{
    /// <summary>
    /// t1 has no score and a skill; t2 has score 400 and no skill. Several tests rely on this
    /// split, for example the allocated score of 600 for t1.
    /// </summary>
    public const string ValidExam = """
        {
          "examId": "word-t1", "app": "word", "version": "1", "languages": ["vi", "en"],
          "projects": [
            {
              "projectId": "p1",
              "title": { "vi": "Dự án 1", "en": "Project 1" },
              "startFile": "start.docx",
              "resources": [ { "path": "media/logo.png", "installTo": "pictures" } ],
              "tasks": [
                { "taskId": "t1", "prompt": { "vi": "Đặt tiêu đề", "en": "Set the title" }, "skill": "props",
                  "checks": [ { "type": "doc_property_equals", "prop": "title", "value": "X" } ] },
                { "taskId": "t2", "prompt": { "vi": "Xoá thông tin", "en": "Remove info" }, "score": 400,
                  "checks": [ { "type": "personal_info_removed" } ] }
              ]
            }
          ]
        }
        """;

    /// <summary>
    /// Each instance gets its own folder, with the prefix "pvpk-".
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("pvpk-").FullName;

    public PackageFolder(Action<JsonObject>? change = null)
    {
        var exam = JsonNode.Parse(ValidExam)!.AsObject();
        // The callback runs on the parsed tree before anything is written, so tests never edit
        // exam.json on disk.
        change?.Invoke(exam);
        File.WriteAllText(Path.Combine(Dir, "exam.json"), exam.ToJsonString());
        // The files hold only short strings, not real Office documents; the package tests only
        // need them to exist.
        Write("start.docx", "docx");
        Write("data.xlsx", "xlsx");
        Write("media/logo.png", "png");
    }

    /// <summary>
    /// Both helpers always use the first project; Task indexes that project's task list.
    /// </summary>
    public static JsonObject Project(JsonObject exam) => exam["projects"]![0]!.AsObject();
    public static JsonObject Task(JsonObject exam, int i) => Project(exam)["tasks"]![i]!.AsObject();

    public void Write(string relative, string text)
    {
        var path = Path.Combine(Dir, relative);
        // Parent folders are created so that nested paths such as "media/logo.png" can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
