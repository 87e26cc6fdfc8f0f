using System.IO.Compression;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.PowerPoint;

/// <summary>The stand-in Exam Center's PowerPoint package, loaded from its folder and graded as the program grades it.</summary>
public sealed class SamplePackageTests : IDisposable
{
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    [Fact]
    public void The_sample_PowerPoint_package_fails_on_its_start_file_and_passes_once_done()
    {
        // Found from this source file, so the test runs whatever the build output folder is.
        string folder = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", ".."));
        string dir = Path.Combine(folder, "stubs", "ExamCenter", "exams", "powerpoint-basics");
        ExamLoadResult loaded = ExamPackageLoader.Load(dir);
        Assert.True(loaded.IsValid, string.Join("; ", loaded.Diagnostics.Select(d => d.Message)));
        ExamPackage package = loaded.Package!;
        string start = Path.Combine(dir, package.Projects[0].StartFile[0]);

        ProjectResult before = ExamGrader.Default.GradeProject(package, "gioi-thieu",
            new GradingInput { WorkFiles = [start], StartFiles = [start], OutputDir = "" });
        Assert.All(before.Tasks, t => Assert.Equal(GradeStatus.Fail, t.Status));

        // What a candidate saves: slide 3 hidden, Fade on every slide, "Minh Phát" in a red run of
        // its own, landscape notes, the title set and the author names removed.
        string done = temp.File("gioi-thieu.pptx");
        File.Copy(start, done);
        using (ZipArchive zip = ZipFile.Open(done, ZipArchiveMode.Update))
        {
            Edit(zip, "ppt/slides/slide1.xml", x => x
                .Replace("<a:t>Giới thiệu Công ty Minh Phát</a:t></a:r>",
                    "<a:t>Giới thiệu Công ty </a:t></a:r><a:r><a:rPr lang=\"vi-VN\"><a:solidFill><a:srgbClr val=\"FF0000\"/></a:solidFill></a:rPr><a:t>Minh Phát</a:t></a:r>"));
            for (int i = 1; i <= 3; i++)
                Edit(zip, $"ppt/slides/slide{i}.xml", x => x.Replace("</p:cSld>", "</p:cSld><p:transition spd=\"med\"><p:fade/></p:transition>"));
            Edit(zip, "ppt/slides/slide3.xml", x => x.Replace("<p:sld ", "<p:sld show=\"0\" "));
            Edit(zip, "ppt/presentation.xml", x => x.Replace("<p:notesSz cx=\"6858000\" cy=\"9144000\"/>", "<p:notesSz cx=\"9144000\" cy=\"6858000\"/>"));
            Edit(zip, "docProps/core.xml", x => x.Replace("<dc:title>Giới thiệu</dc:title>", "<dc:title>Giới thiệu Minh Phát</dc:title>")
                .Replace("<dc:creator>Nguyễn Văn An</dc:creator>", "").Replace("<cp:lastModifiedBy>Nguyễn Văn An</cp:lastModifiedBy>", ""));
        }
        ProjectResult after = ExamGrader.Default.GradeProject(package, "gioi-thieu",
            new GradingInput { WorkFiles = [done], StartFiles = [start], OutputDir = "" });
        Assert.All(after.Tasks.SelectMany(t => t.Checks), c => Assert.Equal(GradeStatus.Pass, c.Status));
        Assert.Equal(ExamPackage.MaxScore, after.Points);
    }

    private static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    private static void Edit(ZipArchive zip, string name, Func<string, string> change)
    {
        ZipArchiveEntry entry = zip.GetEntry(name)!;
        string text;
        using (var reader = new StreamReader(entry.Open()))
            text = reader.ReadToEnd();
        string changed = change(text);
        Assert.NotEqual(text, changed);
        entry.Delete();
        using var writer = new StreamWriter(zip.CreateEntry(name).Open());
        writer.Write(changed);
    }
}
