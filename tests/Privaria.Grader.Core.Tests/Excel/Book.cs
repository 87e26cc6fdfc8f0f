using System.Globalization;
using System.IO.Compression;
using System.Text;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.Excel;

/// <summary>
/// A small .xlsx for the Excel tests: sheets from their inner XML, and optionally styles, a theme,
/// defined names, tables, charts, chart sheets and external hyperlinks, written through
/// <see cref="OoxmlBuilder"/>.
/// </summary>
public sealed class Book
{
    public const string X14 = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main";
    public const string Xm = "http://schemas.microsoft.com/office/excel/2006/main";
    public const string C = "http://schemas.openxmlformats.org/drawingml/2006/chart";
    public const string Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
    private const string Rel = OoxmlBuilder.R + "/";

    private readonly List<(string Name, StringBuilder Body, bool IsChartsheet)> sheets = [];
    private readonly List<OoxmlPart> parts = [];
    private readonly List<(int Sheet, string Id, string Url)> links = [];
    private string names = "";
    private string workbookPr = "";

    /// <summary>A workbook whose one sheet, "S", holds <paramref name="body"/>.</summary>
    public static Book Of(string body, string sheet = "S") => new Book().Sheet(sheet, body);

    /// <summary>Adds a worksheet; <paramref name="body"/> is the inner XML of its worksheet element.</summary>
    public Book Sheet(string name, string body)
    {
        sheets.Add((name, new StringBuilder(body), false));
        return this;
    }

    /// <summary>Adds a chart sheet holding one chart.</summary>
    public Book ChartSheet(string name, string chartXml)
    {
        sheets.Add((name, new StringBuilder(), true));
        return Chart(chartXml);
    }

    /// <summary>The styles part, from the inner XML of styleSheet.</summary>
    public Book Styles(string inner) => Part("xl/styles.xml", $"<styleSheet xmlns=\"{OoxmlBuilder.S}\">{inner}</styleSheet>", Rel + "styles");

    /// <summary>A theme part with the given name and accent1 colour.</summary>
    public Book Theme(string name, string accent1 = "4472C4") => Part("xl/theme/theme1.xml",
        $"<a:theme xmlns:a=\"{OoxmlBuilder.A}\" name=\"{name}\"><a:themeElements><a:clrScheme name=\"{name}\">" +
        "<a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1><a:lt1><a:sysClr val=\"window\" lastClr=\"FFFFFF\"/></a:lt1>" +
        $"<a:dk2><a:srgbClr val=\"44546A\"/></a:dk2><a:lt2><a:srgbClr val=\"E7E6E6\"/></a:lt2><a:accent1><a:srgbClr val=\"{accent1}\"/></a:accent1>" +
        "</a:clrScheme></a:themeElements></a:theme>", Rel + "theme");

    /// <summary>The workbook's defined names, as definedName elements.</summary>
    public Book Names(string definedNames)
    {
        names = definedNames;
        return this;
    }

    /// <summary>A table part on the last sheet, from its attributes and inner XML.</summary>
    public Book Table(string reference, string columns, string attributes = "", string inner = "")
    {
        int n = parts.Count + 1;
        // A column written "Qty|sum" carries that totals-row function.
        string cols = string.Concat(columns.Split(',').Select((c, i) => c.Split('|') is var p && p.Length > 1
            ? $"<tableColumn id=\"{i + 1}\" name=\"{p[0]}\" totalsRowFunction=\"{p[1]}\"/>"
            : $"<tableColumn id=\"{i + 1}\" name=\"{c}\"/>"));
        Last.Body.Append("<tableParts count=\"1\"><tablePart r:id=\"rIdT\"/></tableParts>");
        return Part($"xl/tables/table{n}.xml",
            $"<table xmlns=\"{OoxmlBuilder.S}\" id=\"{n}\" name=\"Table{n}\" displayName=\"Table{n}\" ref=\"{reference}\" {attributes}>" +
            $"{inner}<tableColumns count=\"{columns.Split(',').Length}\">{cols}</tableColumns></table>",
            Rel + "table", SheetPart(sheets.Count - 1), "rIdT");
    }

    /// <summary>
    /// A chart on the last sheet, anchored from (column, row) 0-based; with a colour style id the
    /// chart gets a chartColorStyle part.
    /// </summary>
    public Book Chart(string chartXml, int column = 4, int row = 1, string? descr = null, int? colorStyle = null)
    {
        int n = parts.Count + 1;
        string drawing = $"xl/drawings/drawing{n}.xml";
        string chart = $"xl/charts/chart{n}.xml";
        Last.Body.Append("<drawing r:id=\"rIdD\"/>");
        Part(drawing,
            $"<xdr:wsDr xmlns:xdr=\"{Xdr}\" xmlns:a=\"{OoxmlBuilder.A}\" xmlns:r=\"{OoxmlBuilder.R}\" xmlns:c=\"{C}\"><xdr:twoCellAnchor>" +
            $"<xdr:from><xdr:col>{column}</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>{row}</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:from>" +
            $"<xdr:to><xdr:col>{column + 6}</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>{row + 14}</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:to>" +
            $"<xdr:graphicFrame><xdr:nvGraphicFramePr><xdr:cNvPr id=\"2\" name=\"Chart 1\"{(descr is null ? "" : $" descr=\"{descr}\"")}/></xdr:nvGraphicFramePr>" +
            "<a:graphic><a:graphicData><c:chart r:id=\"rIdC\"/></a:graphicData></a:graphic></xdr:graphicFrame><xdr:clientData/></xdr:twoCellAnchor></xdr:wsDr>",
            Rel + "drawing", SheetPart(sheets.Count - 1), "rIdD");
        Part(chart, chartXml, Rel + "chart", drawing, "rIdC");
        return colorStyle is { } id
            ? Part($"xl/charts/colors{n}.xml",
                $"<cs:colorStyle xmlns:cs=\"http://schemas.microsoft.com/office/drawing/2012/chartStyle\" meth=\"cycle\" id=\"{id}\"/>",
                "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle", chart)
            : this;
    }

    /// <summary>Turns on "remove personal information on save" (workbookPr filterPrivacy).</summary>
    public Book FilterPrivacy()
    {
        workbookPr = "<workbookPr filterPrivacy=\"1\"/>";
        return this;
    }

    /// <summary>Marks rows of the last sheet hidden, as a filter leaves them.</summary>
    public Book HideRows(params int[] rows)
    {
        foreach (int row in rows)
            Last.Body.Replace($"<row r=\"{row}\">", $"<row r=\"{row}\" hidden=\"1\">");
        return this;
    }

    /// <summary>Any other part, such as document properties.</summary>
    public Book With(OoxmlPart part)
    {
        parts.Add(part);
        return this;
    }

    /// <summary>An external hyperlink relationship on the last sheet, with the given id.</summary>
    public Book Link(string id, string url)
    {
        links.Add((sheets.Count - 1, id, url));
        return this;
    }

    public string Save(string path)
    {
        var sheetParts = sheets.Select((s, i) => new OoxmlPart(SheetPart(i),
            s.IsChartsheet
                ? $"<chartsheet xmlns=\"{OoxmlBuilder.S}\" xmlns:r=\"{OoxmlBuilder.R}\">{s.Body}</chartsheet>"
                : $"<worksheet xmlns=\"{OoxmlBuilder.S}\" xmlns:r=\"{OoxmlBuilder.R}\" xmlns:x14=\"{X14}\" xmlns:xm=\"{Xm}\">{s.Body}</worksheet>",
            Rel + (s.IsChartsheet ? "chartsheet" : "worksheet"), Id: $"rIdS{i + 1}"));
        string workbook = $"<workbook xmlns=\"{OoxmlBuilder.S}\" xmlns:r=\"{OoxmlBuilder.R}\">{workbookPr}<sheets>" +
            string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.Name}\" sheetId=\"{i + 1}\" r:id=\"rIdS{i + 1}\"/>")) +
            $"</sheets>{(names.Length == 0 ? "" : $"<definedNames>{names}</definedNames>")}</workbook>";
        OoxmlBuilder.Xlsx(path, workbook, [.. sheetParts, .. parts]);
        if (links.Count > 0)
        {
            // OoxmlBuilder writes internal relationships only; external ones are added to the sheet's rels here.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Update);
            foreach (var group in links.GroupBy(l => l.Sheet))
            {
                string name = $"xl/worksheets/_rels/sheet{group.Key + 1}.xml.rels";
                string existing = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"></Relationships>";
                if (zip.GetEntry(name) is { } entry)
                {
                    using (var reader = new StreamReader(entry.Open())) existing = reader.ReadToEnd();
                    entry.Delete();
                }
                string added = string.Concat(group.Select(l =>
                    $"<Relationship Id=\"{l.Id}\" Type=\"{Rel}hyperlink\" Target=\"{l.Url}\" TargetMode=\"External\"/>"));
                using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                writer.Write(existing.Replace("</Relationships>", added + "</Relationships>", StringComparison.Ordinal));
            }
        }
        return path;
    }

    private (string Name, StringBuilder Body, bool IsChartsheet) Last => sheets[^1];

    private string SheetPart(int i) => sheets[i].IsChartsheet ? $"xl/chartsheets/sheet{i + 1}.xml" : $"xl/worksheets/sheet{i + 1}.xml";

    private Book Part(string name, string xml, string type, string? source = null, string? id = null)
    {
        parts.Add(new OoxmlPart(name, xml, type, source, Id: id));
        return this;
    }

    /// <summary>
    /// sheetData from cells written "A1=text", "B2=5", "C3==SUM(B2:B3)|7" (a formula and its saved
    /// value) or "D4#2=5" (style index 2); a value that is not a number is an inline string.
    /// </summary>
    public static string Data(params string[] cells)
    {
        var rows = cells.Select(c =>
        {
            int eq = c.IndexOf('=');
            string head = c[..eq], content = c[(eq + 1)..];
            string[] refStyle = head.Split('#');
            string reference = refStyle[0];
            string style = refStyle.Length > 1 ? $" s=\"{refStyle[1]}\"" : "";
            int row = int.Parse(string.Concat(reference.SkipWhile(char.IsLetter)), CultureInfo.InvariantCulture);
            string formula = "", value = content;
            if (content.StartsWith('='))
            {
                string[] split = content[1..].Split('|');
                formula = $"<f>{System.Security.SecurityElement.Escape(split[0])}</f>";
                value = split.Length > 1 ? split[1] : "";
            }
            bool number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            string xml = value.Length == 0 ? $"<c r=\"{reference}\"{style}>{formula}</c>"
                : number ? $"<c r=\"{reference}\"{style}>{formula}<v>{value}</v></c>"
                : formula.Length > 0 ? $"<c r=\"{reference}\"{style} t=\"str\">{formula}<v>{value}</v></c>"
                : $"<c r=\"{reference}\"{style} t=\"inlineStr\"><is><t>{value}</t></is></c>";
            return (row, xml);
        });
        return "<sheetData>" + string.Concat(rows.GroupBy(r => r.row).OrderBy(g => g.Key)
            .Select(g => $"<row r=\"{g.Key}\">{string.Concat(g.Select(r => r.xml))}</row>")) + "</sheetData>";
    }

    /// <summary>A chartSpace: the plot area's inner XML, then what follows it in c:chart (legend etc.), after an optional title.</summary>
    public static string ChartXml(string plot, string after = "<c:legend><c:legendPos val=\"r\"/></c:legend>", string title = "") =>
        $"<c:chartSpace xmlns:c=\"{C}\" xmlns:a=\"{OoxmlBuilder.A}\" xmlns:r=\"{OoxmlBuilder.R}\"><c:chart>{title}" +
        $"<c:plotArea>{plot}</c:plotArea>{after}</c:chart></c:chartSpace>";

    /// <summary>A clustered column group with its category and value axes.</summary>
    public static string Columns(string series, string catAxis = "", string valAxis = "", string groupExtra = "") =>
        $"<c:barChart><c:barDir val=\"col\"/><c:grouping val=\"clustered\"/>{series}{groupExtra}<c:axId val=\"1\"/><c:axId val=\"2\"/></c:barChart>" +
        $"<c:catAx><c:axId val=\"1\"/><c:delete val=\"0\"/>{catAxis}<c:crossAx val=\"2\"/></c:catAx>" +
        $"<c:valAx><c:axId val=\"2\"/><c:delete val=\"0\"/>{valAxis}<c:crossAx val=\"1\"/></c:valAx>";

    /// <summary>A series named by a literal, with its value and optional category references.</summary>
    public static string Ser(string name, string values, string? categories = null, string labels = "") =>
        $"<c:ser><c:tx><c:v>{name}</c:v></c:tx>{labels}" +
        (categories is null ? "" : $"<c:cat><c:strRef><c:f>{categories}</c:f></c:strRef></c:cat>") +
        $"<c:val><c:numRef><c:f>{values}</c:f></c:numRef></c:val></c:ser>";

    /// <summary>A title element with literal rich text (or none), above the chart unless overlaid.</summary>
    public static string Title(string? text, bool overlay = false) =>
        "<c:title>" + (text is null ? "" : $"<c:tx><c:rich><a:p><a:r><a:t>{text}</a:t></a:r></a:p></c:rich></c:tx>") +
        $"<c:overlay val=\"{(overlay ? 1 : 0)}\"/></c:title>";
}
