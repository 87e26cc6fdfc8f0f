using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Tests.Core;
using static Privaria.Grader.Core.Tests.Excel.Book;

namespace Privaria.Grader.Core.Tests.Excel;

/// <summary>The stand-in Exam Center's Excel package, loaded from its folder and graded as the program grades it.</summary>
public sealed class SamplePackageTests : IDisposable
{
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    [Fact]
    public void The_sample_Excel_package_fails_on_its_start_file_and_passes_once_done()
    {
        // Found from this source file, since the build output may live outside the repository.
        string folder = SourceFile();
        while (!File.Exists(Path.Combine(folder, "Privaria.sln"))) folder = Path.GetDirectoryName(folder)!;
        string dir = Path.Combine(folder, "stubs", "ExamCenter", "exams", "excel-basics");
        ExamLoadResult loaded = ExamPackageLoader.Load(dir);
        Assert.True(loaded.IsValid, string.Join("; ", loaded.Diagnostics.Select(d => d.Message)));
        ExamPackage package = loaded.Package!;
        string start = Path.Combine(dir, package.Projects[0].StartFile[0]);

        ProjectResult before = ExamGrader.Default.GradeProject(package, "doanh-thu",
            new GradingInput { WorkFiles = [start], StartFiles = [start], OutputDir = "" });
        Assert.All(before.Tasks, t => Assert.Equal(GradeStatus.Fail, t.Status));

        string done = new Book()
            .Sheet("Sheet1", "<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"1\" topLeftCell=\"A2\" state=\"frozen\"/></sheetView></sheetViews>" +
                Data("A1=Cửa hàng", "B1=Doanh thu", "A2=Hà Nội", "B2#1=120", "A3=Đà Nẵng", "B3#1=80", "A4=TP. Hồ Chí Minh", "B4#1=200",
                    "A5=Tổng", "B5#1==SUM(B2:B4)|400"))
            .Chart(ChartXml(Columns(Ser("Doanh thu", "Sheet1!$B$2:$B$4", "Sheet1!$A$2:$A$4"))))
            .Styles("<cellXfs count=\"2\"><xf/><xf numFmtId=\"2\"/></cellXfs>")
            .With(OoxmlBuilder.CoreProperties("<dc:title>Doanh thu 2026</dc:title>"))
            .Save(temp.File("doanh-thu.xlsx"));
        ProjectResult after = ExamGrader.Default.GradeProject(package, "doanh-thu",
            new GradingInput { WorkFiles = [done], StartFiles = [start], OutputDir = "" });
        Assert.All(after.Tasks.SelectMany(t => t.Checks), c => Assert.Equal(GradeStatus.Pass, c.Status));
        Assert.Equal(ExamPackage.MaxScore, after.Points);
    }

    private static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;
}
