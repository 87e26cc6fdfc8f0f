using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.Word;

/// <summary>The Word extractors the shipped tables come from, run on samples as a calibration run does.</summary>
public sealed class WordCalibrationTests : IDisposable
{
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    private IReadOnlyList<CalibrationEntry> Extract(string table, params (string File, string Doc)[] samples)
    {
        foreach (var (file, doc) in samples)
        {
            (string xml, OoxmlPart[] parts) = WordDocs.Get(doc);
            OoxmlBuilder.Docx(temp.File(file), xml, parts);
        }
        return CalibrationExtractors.Create(CalibrationExtractors.Find()[(ExamApp.Word, table)]).Extract(new DirectoryInfo(temp.Root));
    }

    [Fact]
    public void Style_sets_are_keyed_by_sample_and_named_from_names_json()
    {
        File.WriteAllText(temp.File("names.json"), """{"shaded":"Shaded"}""");

        CalibrationEntry entry = Assert.Single(Extract("style-sets", ("shaded.docx", "design")));

        Assert.Equal(("shaded", "Shaded", "4472C4", "56"), (entry.Key, (string?)entry.Fingerprint!["name"],
            (string?)entry.Fingerprint["properties"]!["Title/p.shd.fill"], (string?)entry.Fingerprint["properties"]!["Title/r.sz.val"]));
    }

    [Fact]
    public void Table_cell_spacing_records_the_stored_share_of_the_typed_spacing_and_rejects_disagreeing_samples()
    {
        CalibrationEntry entry = Assert.Single(Extract("table-cell-spacing", ("spacing-0.1in.docx", "tables"), ("notes.docx", "text")));
        Assert.Equal(("storedPerTyped", 0.5), (entry.Key, entry.Fingerprint!.GetValue<double>()));

        Assert.Throws<InvalidDataException>(() => Extract("table-cell-spacing", ("spacing-0.2in.docx", "tables")));
    }
}
