using System.IO.Compression;
using System.Text;

namespace Privaria.Grader.Core.Tests.Core;

/// <summary>
/// A part to put in a test package. With a relationship type, a relationship to it is added from
/// <see cref="Source"/> (the main part when null, "/" for the package root). A part with empty XML
/// only adds that relationship: to a part written elsewhere, or to the URL in Name when External.
/// </summary>
public sealed record OoxmlPart(string Name, string Xml, string? RelationshipType = null, string? Source = null,
    string? ContentType = null, string? Id = null, bool External = false);

/// <summary>
/// Builds small .docx/.xlsx/.pptx files from part XML for tests: [Content_Types].xml, the package
/// relationship to the main part and every relationship the parts ask for are written for you.
/// </summary>
public static class OoxmlBuilder
{
    public const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    public const string S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    public const string P = "http://schemas.openxmlformats.org/presentationml/2006/main";
    public const string A = "http://schemas.openxmlformats.org/drawingml/2006/main";
    public const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    public const string OfficeDocumentRel = R + "/officeDocument";
    public const string CorePropertiesRel = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";
    public const string AppPropertiesRel = R + "/extended-properties";
    public const string CustomPropertiesRel = R + "/custom-properties";
    public const string SettingsRel = R + "/settings";
    public const string WorksheetRel = R + "/worksheet";

    /// <summary>A .docx whose word/document.xml is <paramref name="documentXml"/>.</summary>
    public static string Docx(string path, string documentXml, params OoxmlPart[] parts) =>
        Package(path, "word/document.xml",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml", documentXml, parts);

    /// <summary>A .xlsx whose xl/workbook.xml is <paramref name="workbookXml"/>.</summary>
    public static string Xlsx(string path, string workbookXml, params OoxmlPart[] parts) =>
        Package(path, "xl/workbook.xml",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml", workbookXml, parts);

    /// <summary>A .pptx whose ppt/presentation.xml is <paramref name="presentationXml"/>.</summary>
    public static string Pptx(string path, string presentationXml, params OoxmlPart[] parts) =>
        Package(path, "ppt/presentation.xml",
            "application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml", presentationXml, parts);

    /// <summary>A minimal document of the app: an empty body, a workbook with one empty sheet, or a presentation with no slides.</summary>
    public static string Minimal(string path, Privaria.Exam.Package.ExamApp app, params OoxmlPart[] parts) => app switch
    {
        Privaria.Exam.Package.ExamApp.Word => Docx(path, WordDocument(""), parts),
        Privaria.Exam.Package.ExamApp.Excel => Xlsx(path,
            $"<workbook xmlns=\"{S}\" xmlns:r=\"{R}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rIdSheet1\"/></sheets></workbook>",
            [new OoxmlPart("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{S}\"><sheetData/></worksheet>", WorksheetRel,
                ContentType: "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml", Id: "rIdSheet1"), .. parts]),
        _ => Pptx(path, $"<p:presentation xmlns:p=\"{P}\" xmlns:r=\"{R}\"/>", parts),
    };

    /// <summary>w:document with the given inner XML of w:body; the w, r and a prefixes are declared.</summary>
    public static string WordDocument(string bodyXml) =>
        $"<w:document xmlns:w=\"{W}\" xmlns:r=\"{R}\" xmlns:a=\"{A}\"><w:body>{bodyXml}</w:body></w:document>";

    /// <summary>docProps/core.xml with the given dc:/cp: elements, e.g. <c>&lt;dc:creator&gt;An&lt;/dc:creator&gt;</c>.</summary>
    public static OoxmlPart CoreProperties(string elements) => new("docProps/core.xml",
        "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" " +
        "xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\">" + elements + "</cp:coreProperties>",
        CorePropertiesRel, "/", "application/vnd.openxmlformats-package.core-properties+xml");

    /// <summary>docProps/app.xml with the given elements, e.g. <c>&lt;Company&gt;X&lt;/Company&gt;</c>.</summary>
    public static OoxmlPart AppProperties(string elements) => new("docProps/app.xml",
        "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\">" + elements + "</Properties>",
        AppPropertiesRel, "/", "application/vnd.openxmlformats-officedocument.extended-properties+xml");

    /// <summary>docProps/custom.xml holding text properties.</summary>
    public static OoxmlPart CustomProperties(params (string Name, string Value)[] properties) => new("docProps/custom.xml",
        "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/custom-properties\" " +
        "xmlns:vt=\"http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes\">" +
        string.Concat(properties.Select((p, i) =>
            $"<property fmtid=\"{{D5CDD505-2E9C-101B-9397-08002B2CF9AE}}\" pid=\"{i + 2}\" name=\"{p.Name}\"><vt:lpwstr>{p.Value}</vt:lpwstr></property>")) +
        "</Properties>",
        CustomPropertiesRel, "/", "application/vnd.openxmlformats-officedocument.custom-properties+xml");

    /// <summary>
    /// Writes a package with any main part; returns <paramref name="path"/>. Part names are
    /// package-relative ("word/styles.xml"); relationships use targets relative to their source.
    /// </summary>
    public static string Package(string path, string mainPart, string mainContentType, string mainXml, params OoxmlPart[] parts)
    {
        var all = new List<OoxmlPart> { new(mainPart, mainXml, OfficeDocumentRel, "/", mainContentType, "rIdMain") };
        all.AddRange(parts.Select(p => p with { Name = p.Name.TrimStart('/'), Source = p.Source ?? mainPart }));

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        var types = new StringBuilder("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"xml\" ContentType=\"application/xml\"/>");
        foreach (OoxmlPart part in all.Where(p => p.ContentType is not null))
            types.Append($"<Override PartName=\"/{part.Name}\" ContentType=\"{part.ContentType}\"/>");
        Write(zip, "[Content_Types].xml", types.Append("</Types>").ToString());

        foreach (var group in all.Where(p => p.RelationshipType is not null).GroupBy(p => p.Source!.TrimStart('/')))
        {
            string source = group.Key;
            string folder = source.Contains('/') ? source[..(source.LastIndexOf('/') + 1)] : "";
            string rels = source.Length == 0 ? "_rels/.rels" : folder + "_rels/" + source[folder.Length..] + ".rels";
            var xml = new StringBuilder("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            int n = 0;
            foreach (OoxmlPart part in group)
            {
                string target = part.External ? part.Name
                    : part.Name.StartsWith(folder, StringComparison.Ordinal) ? part.Name[folder.Length..] : "/" + part.Name;
                xml.Append($"<Relationship Id=\"{part.Id ?? "rId" + ++n}\" Type=\"{part.RelationshipType}\" Target=\"{target}\"" +
                    (part.External ? " TargetMode=\"External\"/>" : "/>"));
            }
            Write(zip, rels, xml.Append("</Relationships>").ToString());
        }
        foreach (OoxmlPart part in all.Where(p => p.Xml.Length > 0))
            Write(zip, part.Name, part.Xml);
        return path;
    }

    private static void Write(ZipArchive zip, string name, string text)
    {
        using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
        writer.Write(text);
    }
}

/// <summary>A fresh temporary folder, deleted on dispose.</summary>
public sealed class TempFolder : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("privaria-test-").FullName;

    public string File(string name) => Path.Combine(Root, name);

    public void Dispose()
    {
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}
