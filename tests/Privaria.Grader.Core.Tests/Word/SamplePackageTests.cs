using System.IO.Compression;
using System.Text.RegularExpressions;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.Word;

/// <summary>The stand-in Exam Center's Word package, loaded from its folder and graded as the program grades it.</summary>
public sealed class SamplePackageTests : IDisposable
{
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    [Fact]
    public void The_sample_Word_package_fails_on_its_start_files_and_passes_once_done()
    {
        // Found from this source file, so the test runs whatever the build output folder is.
        string dir = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", "..", "stubs", "ExamCenter", "exams", "word-basics"));
        ExamLoadResult loaded = ExamPackageLoader.Load(dir);
        Assert.True(loaded.IsValid, string.Join("; ", loaded.Diagnostics.Select(d => d.Message)));
        ExamPackage package = loaded.Package!;

        // What a candidate saves in each project: the title set, "Cty" replaced, Heading 1 on the
        // first paragraph and 1.5 lines on the rest; landscape, 1.25" side margins, no author names.
        var edits = new Dictionary<string, Action<ZipArchive>>
        {
            ["bao-cao"] = zip =>
            {
                Edit(zip, "word/document.xml", x => Regex.Replace(x, @"\bCty\b", "Công ty")
                    .Replace("<w:p><w:r>", "<w:p><w:pPr><w:spacing w:line=\"360\" w:lineRule=\"auto\"/></w:pPr><w:r>")
                    .Replace("<w:spacing w:line=\"360\" w:lineRule=\"auto\"/></w:pPr><w:r><w:t xml:space=\"preserve\">Báo cáo",
                        "<w:pStyle w:val=\"Heading1\"/></w:pPr><w:r><w:t xml:space=\"preserve\">Báo cáo"));
                Edit(zip, "docProps/core.xml", x => x.Replace("<dc:title>Báo cáo</dc:title>", "<dc:title>Báo cáo quý 3</dc:title>"));
                Add(zip, "word/styles.xml", $"<w:styles xmlns:w=\"{OoxmlBuilder.W}\"><w:style w:type=\"paragraph\" w:styleId=\"Heading1\"><w:name w:val=\"heading 1\"/></w:style></w:styles>");
                Add(zip, "word/_rels/document.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"<Relationship Id=\"rId1\" Type=\"{OoxmlBuilder.StylesRel}\" Target=\"styles.xml\"/></Relationships>");
            },
            ["thu-moi"] = zip =>
            {
                Edit(zip, "word/document.xml", x => x.Replace("<w:pgSz w:w=\"11906\" w:h=\"16838\"/>", "<w:pgSz w:w=\"16838\" w:h=\"11906\" w:orient=\"landscape\"/>")
                    .Replace("w:right=\"1440\"", "w:right=\"1800\"").Replace("w:left=\"1440\"", "w:left=\"1800\""));
                Edit(zip, "docProps/core.xml", x => Regex.Replace(x, "<dc:creator>[^<]*</dc:creator>|<cp:lastModifiedBy>[^<]*</cp:lastModifiedBy>", ""));
            },
        };
        int points = 0;
        foreach (ExamProject project in package.Projects)
        {
            string start = Path.Combine(dir, project.StartFile[0]);
            ProjectResult before = ExamGrader.Default.GradeProject(package, project.ProjectId,
                new GradingInput { WorkFiles = [start], StartFiles = [start], OutputDir = "" });
            Assert.All(before.Tasks, t => Assert.Equal(GradeStatus.Fail, t.Status));

            string done = temp.File(project.StartFile[0]);
            File.Copy(start, done);
            using (ZipArchive zip = ZipFile.Open(done, ZipArchiveMode.Update))
                edits[project.ProjectId](zip);
            ProjectResult after = ExamGrader.Default.GradeProject(package, project.ProjectId,
                new GradingInput { WorkFiles = [done], StartFiles = [start], OutputDir = "" });
            Assert.All(after.Tasks.SelectMany(t => t.Checks), c => Assert.Equal((GradeStatus.Pass, c.Type), (c.Status, c.Type)));
            points += after.Points;
        }
        Assert.Equal(ExamPackage.MaxScore, points);
    }

    private static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    private static void Add(ZipArchive zip, string name, string text)
    {
        using var writer = new StreamWriter(zip.CreateEntry(name).Open());
        writer.Write(text);
    }

    private static void Edit(ZipArchive zip, string name, Func<string, string> change)
    {
        ZipArchiveEntry entry = zip.GetEntry(name)!;
        string text;
        using (var reader = new StreamReader(entry.Open()))
            text = reader.ReadToEnd();
        string changed = change(text);
        Assert.NotEqual(text, changed);
        entry.Delete();
        Add(zip, name, changed);
    }
}
