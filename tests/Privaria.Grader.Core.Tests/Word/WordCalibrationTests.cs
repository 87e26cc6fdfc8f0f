/*
 * Writes sample Word documents into a temporary folder and runs a Word calibration extractor over
 * that folder, then asserts the entries it returns or the error it raises. Extract first builds
 * each (file, sample) pair as a .docx. It then looks up the extractor registered under
 * (ExamApp.Word, table), creates it and extracts from the folder root. So it reads every file
 * written so far in the test, not only the samples just passed. SmartArt writes its own documents
 * into the same folder, which lets a later run add a disagreeing sample on top of the good ones.
 */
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
        // names.json sits beside the samples. The entry keeps the file stem "shaded" as its key
        // and takes its name "Shaded" from this mapping.
        File.WriteAllText(temp.File("names.json"), """{"shaded":"Shaded"}""");

        CalibrationEntry entry = Assert.Single(Extract("style-sets", ("shaded.docx", "design")));

        Assert.Equal(("shaded", "Shaded", "4472C4", "56"), (entry.Key, (string?)entry.Fingerprint!["name"],
            (string?)entry.Fingerprint["properties"]!["Title/p.shd.fill"], (string?)entry.Fingerprint["properties"]!["Title/r.sz.val"]));
    }

    /// <summary>A document holding one SmartArt whose two nodes carry the given shape effects.</summary>
    private void SmartArt(string file, string first, string second)
    {
        string Node(int id, string spPr) => $"<dgm:pt modelId=\"{id}\"><dgm:spPr>{spPr}</dgm:spPr></dgm:pt>";
        const string Dgm = "http://schemas.openxmlformats.org/drawingml/2006/diagram";
        // The inline drawing reaches the data part only through r:dm="rIdDm", so the part must be
        // added under that relationship Id with the diagramData type. The doc point 0 links to
        // nodes 1 and 2 with srcOrd 0 and 1.
        OoxmlBuilder.Docx(temp.File(file), WordDocs.Document(
            $"<w:p><w:r><w:drawing><wp:inline><wp:docPr id=\"1\" name=\"SmartArt\"/><a:graphic><a:graphicData uri=\"{Dgm}\"><dgm:relIds xmlns:dgm=\"{Dgm}\" r:dm=\"rIdDm\"/></a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p>"),
            new OoxmlPart("word/diagrams/data1.xml",
                $"<dgm:dataModel xmlns:dgm=\"{Dgm}\" xmlns:a=\"{OoxmlBuilder.A}\"><dgm:ptLst><dgm:pt modelId=\"0\" type=\"doc\"/>{Node(1, first)}{Node(2, second)}</dgm:ptLst>" +
                "<dgm:cxnLst><dgm:cxn modelId=\"8\" srcId=\"0\" destId=\"1\" srcOrd=\"0\"/><dgm:cxn modelId=\"9\" srcId=\"0\" destId=\"2\" srcOrd=\"1\"/></dgm:cxnLst></dgm:dataModel>",
                OoxmlBuilder.R + "/diagramData", Id: "rIdDm"));
    }

    [Fact]
    public void SmartArt_effects_flatten_the_shared_node_effect_and_reject_nodes_that_differ()
    {
        const string Bevel = "<a:sp3d><a:bevelT w=\"63500\" prst=\"circle\"/></a:sp3d>";
        const string Shadow = "<a:effectLst><a:outerShdw blurRad=\"40000\"><a:srgbClr val=\"000000\"/></a:outerShdw></a:effectLst>" + Bevel;
        SmartArt("bevel-circle.docx", Bevel, Bevel);
        SmartArt("preset-3.docx", Shadow, Shadow);

        IReadOnlyList<CalibrationEntry> entries = Extract("smartart-effects");

        Assert.Equal(
            ["bevel-circle|bevel-circle|bevelT.prst=circle", "preset-3|Preset 3|bevelT.w=63500,outerShdw.blurRad=40000,outerShdw.srgbClr.val=000000"],
            entries.Select(e => $"{e.Key}|{e.Fingerprint!["name"]}|" +
                string.Join(",", e.Fingerprint["effects"]!.AsObject().Select(p => $"{p.Key}={p.Value}"))));
        // Both earlier files stay in the folder, so this run sees three samples. The one whose two
        // nodes carry different effects makes the whole extraction throw.
        SmartArt("uneven.docx", Bevel, Shadow);
        Assert.Throws<InvalidDataException>(() => Extract("smartart-effects"));
    }

    [Fact]
    public void Table_cell_spacing_records_the_stored_share_of_the_typed_spacing_and_rejects_disagreeing_samples()
    {
        // Assert.Single shows that notes.docx adds no entry of its own. The single entry is the
        // ratio 0.5 that comes from the 0.1in sample.
        CalibrationEntry entry = Assert.Single(Extract("table-cell-spacing", ("spacing-0.1in.docx", "tables"), ("notes.docx", "text")));
        Assert.Equal(("storedPerTyped", 0.5), (entry.Key, entry.Fingerprint!.GetValue<double>()));

        // This file holds the same tables document under a name with twice the spacing, and the
        // 0.1in file is still in the folder, so the samples do not agree on one ratio.
        Assert.Throws<InvalidDataException>(() => Extract("table-cell-spacing", ("spacing-0.2in.docx", "tables")));
    }
}
