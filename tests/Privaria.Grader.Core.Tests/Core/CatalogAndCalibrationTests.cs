/*
 * Tests how the grader finds its checks and calibration data. It compares each app's check catalog
 * with the check registry. It loads every embedded calibration table and shows that each extractor
 * library can create its extractors. It also runs one extractor from this assembly through a save
 * and a parse. TestExtractor below exists only so that the attribute-based lookup finds something
 * in the test assembly.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Catalog;
using Privaria.Grader.Core.Checks;

namespace Privaria.Grader.Core.Tests.Core;

public sealed class CatalogAndCalibrationTests
{
    [Theory]
    [InlineData(ExamApp.Word)]
    [InlineData(ExamApp.Excel)]
    [InlineData(ExamApp.PowerPoint)]
    public void CheckCatalog_Load_lists_every_registered_check_of_the_app(ExamApp app)
    {
        CheckCatalog catalog = CheckCatalog.Load(app);

        Assert.Equal(app, catalog.App);
        // The catalog's Implemented entries must match exactly the check types registered for the
        // app; entries with other statuses are ignored.
        Assert.Equal(CheckRegistry.Default.For(app).Select(c => c.Type).Order(),
            catalog.Checks.Where(c => c.Status == CatalogStatus.Implemented).Select(c => c.Type).Order());
    }

    [Theory]
    [InlineData(ExamApp.Word, "word")]
    [InlineData(ExamApp.Excel, "excel")]
    [InlineData(ExamApp.PowerPoint, "powerpoint")]
    public void Every_embedded_calibration_table_loads_under_its_app_folder(ExamApp app, string folder)
    {
        Assert.Equal(folder, CalibrationTable.AppFolder(app));
        // Every table listed for the app must load with its app and name and must have entries. An
        // unknown name throws FileNotFoundException.
        foreach (string name in CalibrationTable.Available(app))
        {
            CalibrationTable table = CalibrationTable.Load(app, name);
            Assert.Equal((app, name), (table.App, table.Name));
            Assert.NotEmpty(table.Entries);
        }
        Assert.Throws<FileNotFoundException>(() => CalibrationTable.Load(app, "no-such-table"));
    }

    [Fact]
    public void Every_extractor_in_the_library_can_be_created()
    {
        // Find with no argument gives the extractors it finds by default. Each must be creatable
        // through Create and must implement ICalibrationExtractor.
        foreach (Type extractor in CalibrationExtractors.Find().Values)
            Assert.IsAssignableFrom<ICalibrationExtractor>(CalibrationExtractors.Create(extractor));
    }

    [Fact]
    public void An_extracted_table_saves_and_reads_back()
    {
        using var temp = new TempFolder();
        // Given this test assembly, Find picks up TestExtractor under the key (Word,
        // "test-table").
        Type type = CalibrationExtractors.Find(typeof(CatalogAndCalibrationTests).Assembly)[(ExamApp.Word, "test-table")];
        IReadOnlyList<CalibrationEntry> entries = CalibrationExtractors.Create(type).Extract(new DirectoryInfo(temp.Root));
        var table = new CalibrationTable { Name = "test-table", App = ExamApp.Word, Source = "tests", Entries = entries };
        // The "out/word" folders do not exist yet, so Save has to create them.
        string path = Path.Combine(temp.Root, "out", "word", "test-table.json");

        table.Save(path);
        using FileStream stream = File.OpenRead(path);
        CalibrationTable read = CalibrationTable.Parse(stream);

        // The app is written as the lowercase string "word", not as a number.
        Assert.Contains("\"app\": \"word\"", File.ReadAllText(path));
        Assert.Equal(1.5, read.Get<double>("storedPerTyped"));
        Assert.Equal("Ö", read.Get<Dictionary<string, string>>("fingerprint")["name"]);
        // Find returns null for an unknown entry, while Get throws KeyNotFoundException.
        Assert.Null(read.Find("missing"));
        Assert.Throws<KeyNotFoundException>(() => read.Get<double>("missing"));
    }
}

/// <summary>
/// Gives one number and one object, with a non-ASCII value, whatever sample folder it is handed.
/// </summary>
[CalibrationExtractor(ExamApp.Word, "test-table")]
public sealed class TestExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples) =>
    [
        new("storedPerTyped", JsonValue.Create(1.5)),
        new("fingerprint", new JsonObject { ["name"] = "Ö" }),
    ];
}
