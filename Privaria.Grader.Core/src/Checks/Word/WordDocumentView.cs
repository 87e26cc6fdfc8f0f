using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Mo mot file .docx thanh cau truc doan van, bang, hinh ve va section.</summary>
internal sealed class WordDocumentView
{
    private readonly Dictionary<XElement, WordParagraph> paragraphByElement;
    /// <summary>Bang mau chu de, chi nap o lan doc dau tien.</summary>
    private ThemeColors? theme;

    private WordDocumentView(OpcPackageReader package)
    {
        Package = package;
        MainPart = package.MainPartName;
        Document = package.ReadXml(MainPart);
        var root = Document.Root;
        var body = root?.Element(WordNames.W + "body");
        // A main part without w:body cannot be read as a document, so opening stops here.
        if (body is null)
            throw new DocumentReadException(package.FilePath, "the main document has no w:body");
        Body = body;

        Styles = WordStyles.Parse(ReadRelated(WordNames.StylesRelationship));
        Numbering = WordNumbering.Parse(ReadRelated(WordNames.NumberingRelationship));
        Settings = ReadRelated(WordNames.SettingsRelationship);

        var paragraphs = new List<WordParagraph>();
        var tables = new List<WordTable>();
        var drawings = new List<WordDrawing>();
        Collect(Body, paragraphs, tables, drawings, false, null);
        Paragraphs = paragraphs;
        // Keys are the XElement instances themselves, so ParagraphOf only finds elements from this
        // Document, not equal copies.
        paragraphByElement = paragraphs.ToDictionary(p => p.Element);
        Tables = tables;
        Drawings = drawings;
        Sections = BuildSections(paragraphs);
    }

    public OpcPackageReader Package { get; }
    public string MainPart { get; }
    public XDocument Document { get; }
    public XElement Body { get; }
    public WordStyles Styles { get; }
    public WordNumbering Numbering { get; }
    /// <summary>word/settings.xml hoac null.</summary>
    public XDocument? Settings { get; }

    public IReadOnlyList<WordParagraph> Paragraphs { get; }
    public IReadOnlyList<WordTable> Tables { get; }
    public IReadOnlyList<WordDrawing> Drawings { get; }
    public IReadOnlyList<WordSection> Sections { get; }
    /// <summary>Bang mau chu de cua tai lieu; rong khi tep khong co phan chu de.</summary>
    public ThemeColors Theme => theme ??= (ReadRelated(WordNames.ThemeRelationship) is { } themeDocument
        ? ThemeColors.Parse(themeDocument) : ThemeColors.Empty);

    public static WordDocumentView Open(OpcPackageReader package) => new(package);

    public WordParagraph? ParagraphOf(XElement paragraph) =>
        paragraphByElement.GetValueOrDefault(paragraph);

    /// <summary>Doan van bao ngoai mot phan tu (vd. w:r).</summary>
    public WordParagraph? ContainingParagraph(XElement element) =>
        element.AncestorsAndSelf(WordNames.W + "p").Select(ParagraphOf).FirstOrDefault(p => p is not null);

    /// <summary>Tai lieu XML cua phan dau tien doc duoc co quan he da cho voi phan chinh, hoac null.</summary>
    public XDocument? ReadRelated(string relationshipType) =>
        Package.RelatedParts(MainPart, relationshipType).Select(Package.TryReadXml).FirstOrDefault(d => d is not null);

    /// <summary>Quan he cua phan chinh theo id, hoac null.</summary>
    public OpcRelationship? Relationship(string? id) =>
        id is null ? null : Package.Relationships(MainPart).FirstOrDefault(r => r.Id == id);

    /// <summary>Gia tri compatibilityMode trong w:compat cua settings; 12 khi khong co.</summary>
    public int CompatibilityMode =>
        int.TryParse(WordNames.WAttr(Settings?.Root?.Element(WordNames.W + "compat")
            ?.Elements(WordNames.W + "compatSetting")
            .FirstOrDefault(s => WordNames.WAttr(s, "name") == "compatibilityMode"), "val"), out var mode) ? mode : 12;


    /// <summary>Cac phan tieu de/chan trang duoc tham chieu tu sectPr cua moi section.</summary>
    public IReadOnlyList<(string Kind, string Type, string Part, int SectionIndex)> HeaderFooterParts()
    {
        var parts = new List<(string, string, string, int)>();
        for (var i = 0; i < Sections.Count; i++)
        {
            foreach (var refElement in Sections[i].Properties
                .Elements().Where(e => e.Name == WordNames.W + "headerReference" || e.Name == WordNames.W + "footerReference"))
            {
                var rel = Relationship(refElement.Attribute(WordNames.R + "id")?.Value);
                // External or unresolved references are dropped; a missing type attribute counts
                // as the default header or footer.
                if (rel is { IsExternal: false, TargetPart: { } part })
                    parts.Add((refElement.Name.LocalName == "headerReference" ? "header" : "footer",
                               WordNames.WAttr(refElement, "type") ?? "default", part, i));
            }
        }
        return parts;
    }

    /// <summary>Van ban cua moi doan trong tai lieu chinh, hop van ban, tieu de/chan trang, chu thich cuoi trang, chu thich cuoi tai lieu va nhan xet.</summary>
    public IEnumerable<string> AllStoryParagraphs()
    {
        foreach (var p in Paragraphs)
            yield return p.Text;
        foreach (var box in Drawings.Select(d => d.TextboxContent).OfType<XElement>())
            foreach (var p in box.Descendants(WordNames.W + "p")
                .Where(p => !p.Ancestors(WordNames.Mc + "Fallback").Any()))
                yield return WordText.Of(p);
        // Distinct stops a part shared by several sections from being read more than once.
        foreach (var part in HeaderFooterParts().Select(h => h.Part).Distinct()
            .Concat(new[]
                {
                    WordNames.FootnotesRelationship,
                    WordNames.EndnotesRelationship,
                    WordNames.CommentsRelationship
                }
                .SelectMany(RelatedParts)))
        {
            // A part that cannot be read contributes no paragraphs instead of failing the whole
            // enumeration.
            foreach (var p in Package.TryReadXml(part)?.Root?.Descendants(WordNames.W + "p")
                .Where(p => !p.Ancestors(WordNames.Mc + "Fallback").Any()) ?? [])
                yield return WordText.Of(p);
        }
    }

    /// <summary>Trang cua doan van theo trang thai Office luc cham.</summary>
    public int PageOf(WordParagraph paragraph, WordLiveState live)
    {
        // Indexes only line up when the live state counted the same paragraphs as this file; a
        // saved-after-edit mismatch would give pages for the wrong paragraphs.
        if (live.ParagraphPages.Count != Paragraphs.Count)
            throw new CheckErrorException(
                $"Trạng thái Office lúc chấm có {live.ParagraphPages.Count} đoạn, tệp có {Paragraphs.Count} đoạn: hãy lưu lại tệp rồi chấm lại.");
        return live.ParagraphPages[paragraph.Index];
    }

    public WordSection SectionOf(WordParagraph paragraph) => Sections[paragraph.SectionIndex];

    /// <summary>Duyet de quy cay XML: bo qua mc:Fallback; doan van va bang trong w:txbxContent khong duoc dua vao danh sach.</summary>
    private void Collect(XElement element, List<WordParagraph> paragraphs, List<WordTable> tables,
        List<WordDrawing> drawings, bool excluded, WordParagraph? currentParagraph)
    {
        foreach (var child in element.Elements())
        {
            // Skipping mc:Fallback keeps an alternate-content element from being counted twice,
            // once as the choice and once as its fallback.
            if (child.Name == WordNames.Mc + "Fallback")
                continue;
            // Once inside w:txbxContent the flag stays set for the whole subtree, so text-box
            // paragraphs and tables never enter the lists or shift indexes; AllStoryParagraphs
            // reads them separately through the drawing.
            var childExcluded = excluded || child.Name == WordNames.W + "txbxContent";

            var newParagraph = currentParagraph;
            if (child.Name == WordNames.W + "p" && !childExcluded)
            {
                // The paragraph index is its position in document order, which PageOf uses to look
                // up the live page list.
                newParagraph = new WordParagraph(this, paragraphs.Count, child);
                paragraphs.Add(newParagraph);
            }
            else if (child.Name == WordNames.W + "tbl" && !childExcluded)
            {
                tables.Add(new WordTable(this, tables.Count, child));
            }
            else if ((child.Name == WordNames.Wp + "inline" || child.Name == WordNames.Wp + "anchor")
                && currentParagraph is not null)
            {
                drawings.Add(new WordDrawing(this, child, currentParagraph));
            }

            // Recursion goes into every child, including w:p and w:tbl, so paragraphs inside table
            // cells are collected too; drawings pick up the nearest enclosing listed paragraph.
            Collect(child, paragraphs, tables, drawings, childExcluded, newParagraph);
        }
    }

    private static List<WordSection> BuildSections(List<WordParagraph> paragraphs)
    {
        var sections = new List<WordSection>();
        var start = 0;
        // w:sectPr trong pPr cua doan van ngoai bang ket thuc mot section; section cuoi dung w:sectPr cua body.
        for (var i = 0; i < paragraphs.Count; i++)
        {
            var paragraph = paragraphs[i];
            paragraph.SectionIndex = sections.Count;
            var sectPr = paragraph.Element.Element(WordNames.W + "pPr")?.Element(WordNames.W + "sectPr");
            // A sectPr in a paragraph inside a table cell does not end a section.
            if (sectPr is not null && paragraph.Cell is null)
            {
                sections.Add(new WordSection(sections.Count, sectPr, start, i));
                // Example: sectPr on paragraphs 3 and 7 gives sections 0–3 and 4–7, and the body's
                // sectPr covers 8 to the last paragraph.
                start = i + 1;
            }
        }
        var bodySectPr = paragraphs.Count > 0
            ? paragraphs[0].Element.Ancestors(WordNames.W + "body").First().Element(WordNames.W + "sectPr")
            : null;
        // With no paragraphs, or no body-level sectPr, an empty sectPr stands in, so there is
        // always at least one section; with zero paragraphs it spans 0 to -1.
        var lastSectPr = bodySectPr ?? new XElement(WordNames.W + "sectPr");
        for (var i = start; i < paragraphs.Count; i++)
            paragraphs[i].SectionIndex = sections.Count;
        sections.Add(new WordSection(sections.Count, lastSectPr, start, paragraphs.Count - 1));
        return sections;
    }

    private IEnumerable<string> RelatedParts(string relationshipType) =>
        Package.RelatedParts(MainPart, relationshipType);
}
