/*
 * Builds a throwaway exam paper on disk and wires an ExamSession to it with fake Office sessions.
 * The constructor writes exam.json and two untitled start files into a fresh temp Root. Package
 * re-reads that folder on each access, so tests that rewrite exam.json see the change. Session
 * gives the session a factory that records each FakeOfficeSession in Offices, and Edit plays the
 * candidate by rewriting a work file's core properties. ManualTime supplies a clock that tests set
 * by hand.
 */
using System.IO.Compression;
using System.Text;
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Tests.Flow;

/// <summary>
/// A two-project Word paper in a temp folder: each task asks for a document title, which the
/// candidate "types" by rewriting the work file's core properties.
/// </summary>
internal sealed class FlowExam : IDisposable
{
    /// <summary>
    /// p1 has two tasks (title A, subject B) and p2 has one (title C). Only the two title tasks
    /// name a skill, so p1's t2 falls under an empty skill name in score cards.
    /// </summary>
    public const string ExamJson = """
        {
          "examId": "flow-1", "app": "word", "version": "1", "languages": ["vi", "en"],
          "durationMinutes": 30, "passScore": 500,
          "projects": [
            { "projectId": "p1", "title": { "vi": "Dự án 1", "en": "Project 1" }, "startFile": "p1.docx",
              "tasks": [
                { "taskId": "t1", "prompt": { "vi": "Đặt tiêu đề A", "en": "Title A" }, "skill": "props",
                  "hint": { "vi": "Thuộc tính", "en": "Properties" },
                  "checks": [ { "type": "doc_property_equals", "prop": "title", "value": "A" } ] },
                { "taskId": "t2", "prompt": { "vi": "Đặt chủ đề B", "en": "Subject B" },
                  "checks": [ { "type": "doc_property_equals", "prop": "subject", "value": "B" } ] } ] },
            { "projectId": "p2", "title": { "vi": "Dự án 2", "en": "Project 2" }, "startFile": "p2.docx",
              "tasks": [
                { "taskId": "t1", "prompt": { "vi": "Đặt tiêu đề C", "en": "Title C" }, "skill": "props",
                  "checks": [ { "type": "doc_property_equals", "prop": "title", "value": "C" } ] } ] }
          ]
        }
        """;

    /// <summary>
    /// A new, uniquely named temp folder for each instance, created when the property initializes.
    /// The folders below are only paths until something creates them.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("pvflow-").FullName;
    public string PackageDir => Path.Combine(Root, "package");
    public string WorkRoot => Path.Combine(Root, "work");
    public string SessionDir => Path.Combine(Root, "session");

    /// <summary>
    /// Only the package folder is filled here; the work and session folders are left to the code
    /// under test.
    /// </summary>
    public FlowExam(string examJson = ExamJson)
    {
        Directory.CreateDirectory(PackageDir);
        File.WriteAllText(Path.Combine(PackageDir, "exam.json"), examJson);
        // The start files carry neither title nor subject, so every check fails until a file is
        // edited.
        WriteDocx(Path.Combine(PackageDir, "p1.docx"));
        WriteDocx(Path.Combine(PackageDir, "p2.docx"));
    }

    /// <summary>
    /// Loaded anew on every get, not cached.
    /// </summary>
    public ExamPackage Package => PackageDownloader.LoadPackage(PackageDir, "flow-1");

    public List<FakeOfficeSession> Offices { get; } = [];

    /// <summary>
    /// A new preparer on every get, rooted at WorkRoot.
    /// </summary>
    public WorkspacePreparer Workspace => new(WorkRoot, _ => "");

    /// <summary>
    /// Each call builds a separate session with a new attempt id; a null time is passed on
    /// unchanged.
    /// </summary>
    public ExamSession Session(AttemptMode mode, TimeProvider? time = null, string language = "vi") => new(
        Package, PackageDir,
        new ExamSessionOptions
        {
            AttemptId = Guid.NewGuid(), Version = 1, Mode = mode, Language = language,
            SessionDir = SessionDir, UserId = "u1",
        },
        app =>
        {
            // Every Office session the session asks for is recorded in creation order. Offices[0]
            // is the first one opened, and a reopen appends another.
            var office = new FakeOfficeSession(app, () => new PixelRect(0, 0, 1280, 1024));
            Offices.Add(office);
            return office;
        },
        Workspace, time);

    /// <summary>A docx with only what the property checks read: the package rels and core.xml.</summary>
    public static void WriteDocx(string path, string? title = null, string? subject = null)
    {
        // ZipFile.Open in Create mode refuses an existing file, which is why Edit deletes the file
        // first.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string xml)
        {
            // UTF-8 without a byte order mark, matching the XML declarations.
            using var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            w.Write(xml);
        }
        Add("[Content_Types].xml", """<?xml version="1.0" encoding="UTF-8"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/><Override PartName="/docProps/core.xml" ContentType="application/vnd.openxmlformats-package.core-properties+xml"/></Types>""");
        Add("_rels/.rels", """<?xml version="1.0" encoding="UTF-8"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/><Relationship Id="rId2" Type="http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties" Target="docProps/core.xml"/></Relationships>""");
        Add("word/document.xml", """<?xml version="1.0" encoding="UTF-8"?><w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body><w:p><w:r><w:t>x</w:t></w:r></w:p></w:body></w:document>""");
        // A null title or subject leaves its element out entirely.
        Add("docProps/core.xml", $"""<?xml version="1.0" encoding="UTF-8"?><cp:coreProperties xmlns:cp="http://schemas.openxmlformats.org/package/2006/metadata/core-properties" xmlns:dc="http://purl.org/dc/elements/1.1/">{(title is null ? "" : $"<dc:title>{title}</dc:title>")}{(subject is null ? "" : $"<dc:subject>{subject}</dc:subject>")}</cp:coreProperties>""");
    }

    /// <summary>What the candidate does in their editor: the open work file gets new properties.</summary>
    public static void Edit(string workFile, string? title = null, string? subject = null)
    {
        // Deleting first lets WriteDocx create the zip anew.
        File.Delete(workFile);
        WriteDocx(workFile, title, subject);
    }

    public void Dispose()
    {
        // An IOException while deleting is swallowed, so disposal does not fail the test.
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}

/// <summary>A clock the test moves by hand.</summary>
internal sealed class ManualTime : TimeProvider
{
    public TimeSpan Now { get; set; }
    /// <summary>
    /// With a frequency of TimeSpan ticks per second, a timestamp is simply Now in ticks. Example:
    /// Now of 30 minutes gives 18,000,000,000 ticks, which the base class turns back into 30
    /// minutes elapsed.
    /// </summary>
    public override long TimestampFrequency => TimeSpan.TicksPerSecond;
    public override long GetTimestamp() => Now.Ticks;
    /// <summary>
    /// Wall time is a fixed base plus Now, so it advances exactly as the test moves the clock.
    /// </summary>
    public override DateTimeOffset GetUtcNow() => new DateTimeOffset(2026, 1, 1, 9, 0, 0, TimeSpan.Zero) + Now;
}
