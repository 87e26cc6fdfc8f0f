/*
 * Builds small WordprocessingML packages as strings for the Word check tests. Get maps a case name
 * to the main document XML and an array of extra OoxmlPart entries, such as styles, numbering,
 * footnotes, comments, headers, footers, settings or a theme. The helpers join markup by plain
 * string interpolation without escaping, so every fragment passed in must already be well-formed
 * XML. Document and Part put the shared namespace list Ns on each root they build, which lets any
 * fragment use the w, r, a, wp, pic, wps, w14, w15 and a14 prefixes. The extended comments and
 * theme parts are built directly because their roots or relationship types differ from what Part
 * produces, and an unknown name throws ArgumentOutOfRangeException.
 */
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.Word;

/// <summary>The small Word documents the Word check tests grade, each made for one family of checks.</summary>
internal static class WordDocs
{
    /// <summary>
    /// Declares every prefix the fragments here use and is written onto each root by Document and
    /// Part; a fragment using a prefix missing from this list would make the generated XML fail to
    /// parse.
    /// </summary>
    private const string Ns = """xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships" xmlns:a="http://schemas.openxmlformats.org/drawingml/2006/main" xmlns:wp="http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing" xmlns:pic="http://schemas.openxmlformats.org/drawingml/2006/picture" xmlns:wps="http://schemas.microsoft.com/office/word/2010/wordprocessingShape" xmlns:w14="http://schemas.microsoft.com/office/word/2010/wordml" xmlns:w15="http://schemas.microsoft.com/office/word/2012/wordml" xmlns:a14="http://schemas.microsoft.com/office/drawing/2010/main" """;

    /// <summary>
    /// Base of the standard package relationship types. Part appends a short name to it, so
    /// "styles" yields the styles relationship and "header" the header one, and the theme part in
    /// Get appends "theme" directly.
    /// </summary>
    private const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

    /// <summary>
    /// The body goes in verbatim, so a section's closing w:sectPr, as in the sections and headers
    /// cases, is passed as part of the body string.
    /// </summary>
    public static string Document(string body) => $"<w:document {Ns}><w:body>{body}</w:body></w:document>";

    /// <summary>
    /// The name gets a word/ prefix, the inner markup is wrapped in a w:{root} element carrying Ns,
    /// and the relationship type is Rel plus the short name. The optional id becomes the
    /// relationship Id, which the headers case sets to rIdH and rIdF so the r:id values in its
    /// sectPr point at the header and footer parts.
    /// </summary>
    public static OoxmlPart Part(string name, string root, string inner, string relationship, string? id = null) =>
        new("word/" + name, $"<w:{root} {Ns}>{inner}</w:{root}>", Rel + relationship, Id: id);

    /// <summary>
    /// Makes one paragraph holding exactly one run; pPr and rPr are always written, empty when not
    /// given, and callers pass raw property markup such as pStyle, numPr, jc or a whole sectPr.
    /// xml:space="preserve" keeps leading, trailing and repeated spaces, and a tab in the text
    /// stays a literal character inside w:t, as in the tabbed cases.
    /// </summary>
    public static string P(string text, string pPr = "", string rPr = "") =>
        $"<w:p><w:pPr>{pPr}</w:pPr><w:r><w:rPr>{rPr}</w:rPr><w:t xml:space=\"preserve\">{text}</w:t></w:r></w:p>";

    /// <summary>
    /// A run with no properties, used where Get assembles a paragraph by hand around bookmarks,
    /// comment ranges, note references, symbols or simple fields, and P's one-run shape does not
    /// fit.
    /// </summary>
    private static string Run(string text) => $"<w:r><w:t xml:space=\"preserve\">{text}</w:t></w:r>";

    /// <summary>
    /// Only the style with id Normal gets w:default="1", making it the default paragraph style.
    /// inner carries basedOn, pPr and rPr markup, so a chain such as Quote based on Spaced based on
    /// Normal is built from separate calls.
    /// </summary>
    private static string Style(string type, string id, string name, string inner = "") =>
        $"<w:style w:type=\"{type}\" w:styleId=\"{id}\"{(id == "Normal" ? " w:default=\"1\"" : "")}><w:name w:val=\"{name}\"/>{inner}</w:style>";

    /// <summary>
    /// The document defaults set the minorHAnsi theme font, size 22 half-points (11 pt), 160 twips
    /// after each paragraph and a line value of 259 with lineRule auto, in 240ths of a line, which
    /// is about 1.08 lines. Normal is always emitted ahead of the caller's styles, so any style
    /// whose basedOn names Normal resolves.
    /// </summary>
    private static OoxmlPart Styles(string styles) => Part("styles.xml", "styles",
        "<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:asciiTheme=\"minorHAnsi\"/><w:sz w:val=\"22\"/></w:rPr></w:rPrDefault>" +
        "<w:pPrDefault><w:pPr><w:spacing w:after=\"160\" w:line=\"259\" w:lineRule=\"auto\"/></w:pPr></w:pPrDefault></w:docDefaults>" +
        Style("paragraph", "Normal", "Normal") + styles, "styles");

    /// <summary>
    /// anchor is the element name, either inline or anchor, and layout markup such as wrapSquare or
    /// wrapNone is placed before wp:docPr. The name fills both name and descr, so the alt text
    /// always equals the name, and docPr id is 1 in every drawing, including the several drawings
    /// in the drawings case.
    /// </summary>
    private static string Drawing(string anchor, string name, string uri, string graphic, string layout = "") =>
        $"<w:r><w:drawing><wp:{anchor}>{layout}<wp:docPr id=\"1\" name=\"{name}\" descr=\"{name}\"/><a:graphic><a:graphicData uri=\"{uri}\">{graphic}</a:graphicData></a:graphic></wp:{anchor}></w:drawing></w:r>";

    /// <summary>
    /// When text is non-empty the shape gets a text box holding one paragraph made by P; an empty
    /// string leaves out wps:txbx entirely, as for the plain rectangle in the drawings case.
    /// </summary>
    private static string Shape(string prst, string text = "") =>
        $"<wps:wsp><wps:spPr><a:prstGeom prst=\"{prst}\"/></wps:spPr>{(text == "" ? "" : $"<wps:txbx><w:txbxContent>{P(text)}</w:txbxContent></wps:txbx>")}</wps:wsp>";

    /// <summary>
    /// graphicData URI for Word shapes, the same string as the wps namespace in Ns; it marks the
    /// anchored shape and text box drawings.
    /// </summary>
    private const string WpsUri = "http://schemas.microsoft.com/office/word/2010/wordprocessingShape";

    /// <summary>
    /// Each fldChar sits in its own run, and the cached result between separate and end is a run
    /// showing 1. The instruction is padded with one space on each side, so Field("PAGE") puts "
    /// PAGE " in instrText; the footer and table of contents cases use it.
    /// </summary>
    private static string Field(string instruction) =>
        $"<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText xml:space=\"preserve\"> {instruction} </w:instrText></w:r><w:r><w:fldChar w:fldCharType=\"separate\"/></w:r>{Run("1")}<w:r><w:fldChar w:fldCharType=\"end\"/></w:r>";

    /// <summary>
    /// Single-line borders on all four sides at width 8 eighths of a point (1 pt), with the offset
    /// measured from the page edge.
    /// </summary>
    private const string Borders = """<w:pgBorders w:offsetFrom="page"><w:top w:val="single" w:sz="8" w:color="auto"/><w:left w:val="single" w:sz="8" w:color="auto"/><w:bottom w:val="single" w:sz="8" w:color="auto"/><w:right w:val="single" w:sz="8" w:color="auto"/></w:pgBorders>""";

    /// <summary>
    /// Landscape page of 15840 by 12240 twips, that is 11 by 8.5 inches at 1440 twips per inch,
    /// with 1-inch top and bottom margins and 1.25-inch (1800 twip) side margins. Both sections in
    /// the sections case share it: the first sectPr sits on a paragraph and the last at the end of
    /// the body.
    /// </summary>
    private const string Page = """<w:pgSz w:w="15840" w:h="12240" w:orient="landscape"/><w:pgMar w:top="1440" w:right="1800" w:bottom="1440" w:left="1800"/>""";

    /// <summary>The title and heading styles of the calibrated "Shaded" style set.</summary>
    private static readonly string Shaded =
        Style("paragraph", "Title", "Title", "<w:basedOn w:val=\"Normal\"/><w:pPr><w:shd w:val=\"clear\" w:fill=\"4472C4\" w:themeFill=\"accent1\"/></w:pPr><w:rPr><w:color w:val=\"FFFFFF\" w:themeColor=\"background1\"/><w:sz w:val=\"56\"/></w:rPr>") +
        Style("paragraph", "Heading1", "heading 1", "<w:basedOn w:val=\"Normal\"/><w:pPr><w:shd w:val=\"clear\" w:fill=\"4472C4\" w:themeFill=\"accent1\"/><w:spacing w:before=\"240\"/></w:pPr><w:rPr><w:color w:val=\"FFFFFF\" w:themeColor=\"background1\"/><w:sz w:val=\"32\"/></w:rPr>") +
        Style("paragraph", "Heading2", "heading 2", "<w:basedOn w:val=\"Normal\"/><w:pPr><w:shd w:val=\"clear\" w:fill=\"D9E2F3\" w:themeFill=\"accent1\" w:themeFillTint=\"33\"/></w:pPr><w:rPr><w:sz w:val=\"26\"/></w:rPr>");

    /// <summary>A document by name.</summary>
    public static (string Xml, OoxmlPart[] Parts) Get(string name) => name switch
    {
        "text" => (Document(
            P("Giới thiệu", "<w:pStyle w:val=\"Heading1\"/>") +
            "<w:p><w:bookmarkStart w:id=\"0\" w:name=\"Dau\"/>" + Run("Nội dung chính") + "<w:bookmarkEnd w:id=\"0\"/></w:p>" +
            P("Đậm", rPr: "<w:b/>") +
            P("Giãn dòng", "<w:pStyle w:val=\"Quote\"/>") +
            P("Nguồn", "<w:jc w:val=\"center\"/>") + P("Đích", "<w:jc w:val=\"center\"/>") +
            "<w:p>" + Run("Đây là phần ") + "<w:r><w:rPr><w:rStyle w:val=\"Strong\"/></w:rPr><w:t>quan trọng</w:t></w:r></w:p>" +
            "<w:p>" + Run("Ký hiệu ") + "<w:r><w:sym w:font=\"Wingdings\" w:char=\"F04A\"/></w:r></w:p>" +
            "<w:p>" + Run("Xem ") + "<w:fldSimple w:instr=\" HYPERLINK &quot;https://example.com&quot; \">" + Run("trang") + "</w:fldSimple></w:p>" +
            "<w:p>" + Run("Theo nghiên cứu ") + "<w:fldSimple w:instr=\" CITATION Smith2020 \\l 1033 \">" + Run("(Smith)") + "</w:fldSimple></w:p>" +
            "<w:p>" + Run("Chú thích ở đây") + "<w:r><w:footnoteReference w:id=\"2\"/></w:r></w:p>" +
            P("Bản mới") +
            P("Kết luận", "<w:pStyle w:val=\"Heading1\"/>") +
            "<w:p><w:commentRangeStart w:id=\"0\"/>" + Run("Xem lại phần này") + "<w:commentRangeEnd w:id=\"0\"/><w:r><w:commentReference w:id=\"0\"/></w:r></w:p>"),
            [Styles(Style("paragraph", "Heading1", "heading 1", "<w:basedOn w:val=\"Normal\"/><w:pPr><w:outlineLvl w:val=\"0\"/></w:pPr>") +
                    Style("paragraph", "Spaced", "Spaced", "<w:basedOn w:val=\"Normal\"/><w:pPr><w:spacing w:line=\"360\" w:lineRule=\"auto\"/></w:pPr>") +
                    Style("paragraph", "Quote", "Quote", "<w:basedOn w:val=\"Spaced\"/>") +
                    Style("character", "Strong", "Strong", "<w:rPr><w:b/></w:rPr>")),
             Part("footnotes.xml", "footnotes", "<w:footnote w:id=\"2\">" + P("Nguồn: sách") + "</w:footnote>", "footnotes"),
             Part("comments.xml", "comments", "<w:comment w:id=\"0\" w:author=\"GV\"><w:p w14:paraId=\"00A1\">" + Run("Sửa") + "</w:p></w:comment>", "comments"),
             new("word/commentsExtended.xml", $"<w15:commentsEx {Ns}><w15:commentEx w15:paraId=\"00A1\" w15:done=\"1\"/></w15:commentsEx>",
                 "http://schemas.microsoft.com/office/2011/relationships/commentsExtended"),
             Part("settings.xml", "settings", "<w:compat><w:compatSetting w:name=\"compatibilityMode\" w:uri=\"http://schemas.microsoft.com/office/word\" w:val=\"15\"/></w:compat>", "settings")]),
        "plain" => (Document(
            "<w:p><w:commentRangeStart w:id=\"0\"/>" + Run("Nội dung chính") + "<w:commentRangeEnd w:id=\"0\"/><w:r><w:commentReference w:id=\"0\"/></w:r><w:r><w:endnoteReference w:id=\"2\"/></w:r></w:p>"),
            [Part("endnotes.xml", "endnotes", "<w:endnote w:id=\"2\">" + P("Nguồn: sách") + "</w:endnote>", "endnotes"),
             Part("comments.xml", "comments", "<w:comment w:id=\"0\" w:author=\"GV\"><w:p w14:paraId=\"00A1\">" + Run("Sửa") + "</w:p></w:comment>", "comments")]),
        "lists" => (Document(
            P("Mục một", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr>") +
            P("Mục hai", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr>") +
            P("Ý con", "<w:numPr><w:ilvl w:val=\"1\"/><w:numId w:val=\"1\"/></w:numPr>") +
            P("Mục ba", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr>") +
            P("Năm", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"3\"/></w:numPr>") +
            P("Chấm một", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"2\"/></w:numPr>") +
            P("Chấm hai", "<w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"2\"/></w:numPr>")),
            [Part("numbering.xml", "numbering",
                "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl>" +
                "<w:lvl w:ilvl=\"1\"><w:start w:val=\"1\"/><w:numFmt w:val=\"lowerLetter\"/><w:lvlText w:val=\"%2.\"/></w:lvl></w:abstractNum>" +
                "<w:abstractNum w:abstractNumId=\"1\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"bullet\"/><w:lvlText w:val=\"\uF0B7\"/>" +
                "<w:pPr><w:ind w:left=\"360\" w:hanging=\"360\"/></w:pPr><w:rPr><w:rFonts w:ascii=\"Symbol\" w:hAnsi=\"Symbol\"/></w:rPr></w:lvl></w:abstractNum>" +
                "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num><w:num w:numId=\"2\"><w:abstractNumId w:val=\"1\"/></w:num>" +
                "<w:num w:numId=\"3\"><w:abstractNumId w:val=\"0\"/><w:lvlOverride w:ilvl=\"0\"><w:startOverride w:val=\"5\"/></w:lvlOverride></w:num>", "numbering")]),
        "tables" => (Document(
            "<w:tbl><w:tblPr><w:tblCellSpacing w:w=\"72\" w:type=\"dxa\"/></w:tblPr><w:tblGrid><w:gridCol w:w=\"1440\"/><w:gridCol w:w=\"1440\"/></w:tblGrid>" +
            Row("<w:tblHeader/><w:trHeight w:val=\"400\"/>", "Tên", "Điểm") + Row("<w:trHeight w:val=\"400\"/>", "An", "1,200") + Row("<w:trHeight w:val=\"400\"/>", "Bình", "7") + "</w:tbl>" +
            P("Giữa") +
            "<w:tbl><w:tblGrid><w:gridCol w:w=\"1440\"/><w:gridCol w:w=\"2880\"/></w:tblGrid>" +
            "<w:tr><w:tc><w:tcPr><w:gridSpan w:val=\"2\"/></w:tcPr>" + P("Gộp") + "</w:tc></w:tr>" + Row("", "x", "y") + "</w:tbl>" + P("")),
            []),
        "drawings" => (Document(
            "<w:p>" + Run("Ảnh") + Drawing("inline", "Logo", "http://schemas.openxmlformats.org/drawingml/2006/picture",
                "<pic:pic><pic:blipFill><a:blip><a:extLst><a:ext><a14:imgProps><a14:imgLayer><a14:imgEffect><a14:artisticBlur/></a14:imgEffect></a14:imgLayer></a14:imgProps></a:ext></a:extLst></a:blip></pic:blipFill>" +
                "<pic:spPr><a:ln><a:solidFill><a:srgbClr val=\"FF0000\"/></a:solidFill></a:ln></pic:spPr></pic:pic>") + "</w:p>" +
            "<w:p>" + Run("Hình") + Drawing("anchor", "Hình 1", WpsUri, Shape("rect"), "<wp:wrapSquare wrapText=\"bothSides\"/>") + "</w:p>" +
            "<w:p>" + Run("Hộp") + Drawing("anchor", "Hộp 1", WpsUri, Shape("rect", "Xin chào"), "<wp:wrapNone/>") + "</w:p>" +
            "<w:p>" + Run("Mô hình 3D") + Drawing("inline", "Mô hình", "http://schemas.microsoft.com/office/drawing/2017/model3d", "") + "</w:p>"),
            []),
        "sections" => (Document(
            P("Cột một") + P("Cột hai", $"<w:sectPr>{Page}{Borders}<w:cols w:num=\"2\" w:space=\"720\"/></w:sectPr>") +
            P("Sau") + $"<w:sectPr><w:type w:val=\"continuous\"/>{Page}{Borders}</w:sectPr>"),
            []),
        "headers" => (Document(
            P("Thân") + "<w:sectPr><w:headerReference w:type=\"default\" r:id=\"rIdH\"/><w:footerReference w:type=\"default\" r:id=\"rIdF\"/></w:sectPr>"),
            [Part("header1.xml", "hdr", P("Tiêu đề"), "header", "rIdH"),
             Part("footer1.xml", "ftr", "<w:p><w:pPr><w:pBdr><w:top w:val=\"single\" w:sz=\"4\" w:color=\"auto\"/></w:pBdr><w:jc w:val=\"right\"/></w:pPr>" +
                "<w:r><w:rPr><w:color w:val=\"4472C4\" w:themeColor=\"accent1\"/></w:rPr><w:t xml:space=\"preserve\">Trang </w:t></w:r>" + Field("PAGE") + "</w:p>", "footer", "rIdF")]),
        "toc" => (Document(
            "<w:sdt><w:sdtPr><w:docPartObj><w:docPartGallery w:val=\"Table of Contents\"/></w:docPartObj></w:sdtPr><w:sdtContent>" +
            P("Mục lục") + "<w:p>" + Field("TOC \\o \"1-3\" \\h \\z \\u") + "</w:p></w:sdtContent></w:sdt>" +
            P("Chương 1")),
            []),
        "design" => (Document(
            P("Tựa", "<w:pStyle w:val=\"Title\"/>") +
            "<w:p><w:r><w:rPr><w14:textOutline w14:w=\"9525\" w14:cap=\"flat\" w14:cmpd=\"sng\" w14:algn=\"ctr\"><w14:solidFill><w14:schemeClr w14:val=\"accent1\"/></w14:solidFill><w14:prstDash w14:val=\"solid\"/><w14:round/></w14:textOutline><w14:textFill><w14:noFill/></w14:textFill></w:rPr><w:t>Hiệu ứng</w:t></w:r></w:p>"),
            [Styles(Shaded)]),
        "themed" => (Document(
            "<w:p>" + Drawing("inline", "Logo", "http://schemas.openxmlformats.org/drawingml/2006/picture",
                "<pic:pic><pic:spPr><a:prstGeom prst=\"rect\"/><a:ln><a:solidFill><a:schemeClr val=\"accent1\"/></a:solidFill></a:ln></pic:spPr></pic:pic>") + "</w:p>"),
            [new("word/theme/theme1.xml", "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:themeElements><a:clrScheme name=\"T\">" +
                "<a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1><a:accent1><a:srgbClr val=\"4472C4\"/></a:accent1></a:clrScheme></a:themeElements></a:theme>",
                Rel + "theme")]),
        "note" => (Document("<w:p>" + Drawing("anchor", "Hộp 1", WpsUri, Shape("rect", "Ghi chú"), "<wp:wrapNone/>") + "</w:p>"), []),
        "tabbed" => (Document(P("Tên\tĐiểm") + P("An\t1,200") + P("Bình\t7")), []),
        "accents" => (Document(P("Co\u0323\u0302t hai", "<w:sectPr/>") + P("và Lan") + "<w:sectPr/>"), []),
        "lan" => (Document(P("An và Lan")), []),
        "tabbed4" => (Document(P("Tên\tĐiểm") + P("An\t1,200") + P("Bình\t7") + P("Chi\t5")), []),
        _ => throw new ArgumentOutOfRangeException(nameof(name), name, null),
    };

    /// <summary>
    /// trPr markup such as tblHeader or trHeight goes in verbatim, and an empty string still writes
    /// an empty w:trPr. Each cell gets a fixed width of 1440 twips (dxa) and one paragraph made by
    /// P, and params lets the tables case pass the cells inline.
    /// </summary>
    private static string Row(string trPr, params string[] cells) =>
        $"<w:tr><w:trPr>{trPr}</w:trPr>{string.Concat(cells.Select(c => $"<w:tc><w:tcPr><w:tcW w:w=\"1440\" w:type=\"dxa\"/></w:tcPr>{P(c)}</w:tc>"))}</w:tr>";
}
