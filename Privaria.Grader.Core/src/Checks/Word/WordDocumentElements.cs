/*
 * Wraps the paragraphs, tables, drawings and fields of a Word document.xml as light views over
 * their XElement nodes. All of them read shared style, numbering and table data through one
 * WordDocumentView. A paragraph builds its effective paragraph and run formatting by stacking
 * property elements into a PropertyChain in precedence order: direct formatting, style chain, list
 * level, the enclosing table's style chain, then document defaults. Cell position and list
 * membership are looked up on first access and cached with a separate flag, so a null answer is
 * cached too. Field extraction walks paragraphs in order with one stack, so fldChar
 * begin/separate/end pairs can nest and can span paragraphs.
 */
using System.Text;
using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Đoạn văn trong document.xml.</summary>
internal sealed class WordParagraph
{
    private readonly WordDocumentView view;
    private string? text;
    private PropertyChain? properties;
    private ListMembership? list;
    /// <summary>
    /// The resolved flags exist because null is a valid cached answer for list and cell; without
    /// them every read of a non-list or non-table paragraph would repeat the lookup.
    /// </summary>
    private bool listResolved;
    private WordCellPosition? cell;
    private bool cellResolved;

    internal WordParagraph(WordDocumentView view, int index, XElement element)
    {
        this.view = view;
        Index = index;
        Element = element;
    }

    public int Index { get; }
    public XElement Element { get; }
    public int SectionIndex { get; internal set; }

    /// <summary>
    /// Computed once and cached, so later edits to Element are not reflected in Text or IsEmpty.
    /// </summary>
    public string Text => text ??= WordText.Of(Element);
    public bool IsEmpty => string.IsNullOrWhiteSpace(Text);

    public XElement? DirectProperties => Element.Element(WordNames.W + "pPr");

    /// <summary>
    /// Falls back to the default paragraph style whenever ById returns null, for example for a
    /// pStyle id that matches no defined style.
    /// </summary>
    public WordStyle Style => view.Styles.ById(WordNames.Val(DirectProperties?.Element(WordNames.W + "pStyle")))
                              ?? view.Styles.DefaultParagraphStyle;

    public WordCellPosition? Cell
    {
        get
        {
            if (cellResolved) return cell;
            cellResolved = true;
            // Ancestors returns the nearest ancestor first, so in a nested table this picks the
            // innermost cell, row and table. The paragraph is therefore placed in the inner table,
            // not the outer one.
            var tc = Element.Ancestors(WordNames.W + "tc").FirstOrDefault();
            var tr = tc?.Ancestors(WordNames.W + "tr").FirstOrDefault();
            var table = tc?.Ancestors(WordNames.W + "tbl").FirstOrDefault();
            // The table is matched by reference against view.Tables; if it is not found there,
            // cell stays null even though the paragraph sits inside a w:tc.
            var wt = table == null ? null : view.Tables.FirstOrDefault(t => ReferenceEquals(t.Element, table));
            // The row index counts preceding rows and the column index counts the row's preceding
            // cells as CellsOf lists them (a cell in a content control included), so merged or
            // grid-spanning cells shift no column.
            if (tc != null && tr != null && wt != null)
                cell = new WordCellPosition(wt,
                    tr.ElementsBeforeSelf(WordNames.W + "tr").Count(),
                    WordTable.CellsOf(tr).TakeWhile(c => c != tc).Count());
            return cell;
        }
    }

    // Thuộc tính hiệu lực tại đoạn: trực tiếp → kiểu → numbering → dây chuyền bảng → mặc định.
    public PropertyChain Properties =>
        properties ??= new PropertyChain([
            .. new[] { DirectProperties }.OfType<XElement>(),
            .. view.Styles.Chain(Style).Select(s => s.ParagraphProperties).OfType<XElement>(),
            .. new[] { List?.Definition.ParagraphProperties }.OfType<XElement>(),
            .. TableStyleChain().Select(s => s.ParagraphProperties).OfType<XElement>(),
            .. new[] { view.Styles.DefaultParagraphProperties }.OfType<XElement>()]);

    public ListMembership? List
    {
        get
        {
            if (listResolved) return list;
            listResolved = true;
            XElement? direct = DirectProperties?.Element(WordNames.W + "numPr");
            // Takes the first numPr, in Styles.Chain order, that carries a numId; a style numPr
            // with only ilvl is skipped.
            XElement? fromStyle = view.Styles.Chain(Style)
                .Select(s => s.ParagraphProperties?.Element(WordNames.W + "numPr"))
                .FirstOrDefault(n => n?.Element(WordNames.W + "numId") != null);
            // numId and ilvl are chosen independently, direct first and then style, with level
            // defaulting to "0". For example, a direct numPr holding only ilvl 2 under a style
            // with numId 5 gives list 5, level 2.
            string? id = WordNames.Val(direct?.Element(WordNames.W + "numId")) ??
                         WordNames.Val(fromStyle?.Element(WordNames.W + "numId"));
            string? level = WordNames.Val(direct?.Element(WordNames.W + "ilvl")) ??
                            WordNames.Val(fromStyle?.Element(WordNames.W + "ilvl")) ?? "0";
            // If either value fails to parse, or there is no numId at all, the paragraph is
            // treated as not in a list and Membership is not called.
            list = int.TryParse(id, out int numId) && int.TryParse(level, out int ilvl)
                ? view.Numbering.Membership(numId, ilvl, view.Styles) : null;
            return list;
        }
    }

    public int? OutlineLevel
    {
        get
        {
            // Only levels 0 to 8 count. For example, outlineLvl 3 gives 3, while 9, -1 or a
            // non-numeric value gives null.
            if (!int.TryParse(Properties.Val("outlineLvl"), out int level) || level < 0 || level >= 9) return null;
            return level;
        }
    }

    // Thuộc tính hiệu lực của run: trực tiếp → kiểu ký tự (rStyle) → kiểu đoạn → bảng → mặc định.
    public PropertyChain RunProperties(XElement run)
    {
        // Builds a fresh chain on every call, since it depends on the run passed in. Only the
        // paragraph-level parts come from the paragraph.
        var direct = run.Element(WordNames.W + "rPr");
        // A run with no rStyle, or with an unknown one, still inherits from the default character
        // style here, ahead of the paragraph style's run properties.
        var charStyle = view.Styles.ById(WordNames.Val(direct?.Element(WordNames.W + "rStyle")))
                        ?? view.Styles.DefaultCharacterStyle;
        return new PropertyChain([
            .. new[] { direct }.OfType<XElement>(),
            .. view.Styles.Chain(charStyle).Select(s => s.RunProperties).OfType<XElement>(),
            .. view.Styles.Chain(Style).Select(s => s.RunProperties).OfType<XElement>(),
            .. TableStyleChain().Select(s => s.RunProperties).OfType<XElement>(),
            .. new[] { view.Styles.DefaultRunProperties }.OfType<XElement>()]);
    }

    /// <summary>
    /// Unlike RunProperties, this returns null rather than the default character style when the run
    /// names no known style.
    /// </summary>
    public WordStyle? CharacterStyle(XElement run)
        => view.Styles.ById(WordNames.Val(run.Element(WordNames.W + "rPr")?.Element(WordNames.W + "rStyle")));

    // Các mảnh văn bản khác rỗng của đoạn.
    public IEnumerable<TextPiece> TextPieces => WordText.Pieces(Element).Where(p => p.Text.Length > 0);

    /// <summary>
    /// Text longer than 60 characters is cut to its first 60 and marked with an ellipsis, so the
    /// label stays short.
    /// </summary>
    public override string ToString() => $"#{Index} \"{(Text.Length > 60 ? Text[..60] + "…" : Text)}\"";

    // Dây chuyền bảng của ô chứa đoạn này; rỗng khi đoạn không nằm trong ô.
    private IReadOnlyList<WordStyle> TableStyleChain()
    {
        if (Cell == null) return Array.Empty<WordStyle>();
        var ts = Cell.Table.Properties;
        // A table with no tblStyle, or an unknown one, uses the document's default table style
        // chain.
        var style = view.Styles.ById(WordNames.Val(ts?.Element(WordNames.W + "tblStyle"))) ?? view.Styles.DefaultTableStyle;
        return view.Styles.Chain(style);
    }
}

/// <summary>Bảng trong document.xml (kể cả bảng lồng).</summary>
internal sealed class WordTable
{
    private readonly WordDocumentView view;

    internal WordTable(WordDocumentView view, int index, XElement element)
    {
        this.view = view;
        Index = index;
        Element = element;
    }

    public int Index { get; }
    public XElement Element { get; }
    public XElement? Properties => Element.Element(WordNames.W + "tblPr");
    /// <summary>
    /// Only direct w:tr children are included, so rows of nested tables are not counted. A new list
    /// is built on each access.
    /// </summary>
    public IReadOnlyList<XElement> Rows => Element.Elements(WordNames.W + "tr").ToList();

    /// <summary>
    /// Cells wrapped in a content control count only when the tc's grandparent is the sdt itself.
    /// This keeps cells of tables nested inside that sdt out of the row.
    /// </summary>
    public static IReadOnlyList<XElement> CellsOf(XElement row)
        => row.Elements()
            .SelectMany(e => e.Name == WordNames.W + "tc" ? [e]
                : e.Name == WordNames.W + "sdt" ? e.Descendants(WordNames.W + "tc").Where(tc => tc.Parent?.Parent == e)
                : [])
            .ToList();

    /// <summary>
    /// A gridCol whose width does not parse becomes 0, keeping positions aligned with the grid; a
    /// table with no tblGrid yields an empty list.
    /// </summary>
    public IReadOnlyList<double> GridWidths
        => (Element.Element(WordNames.W + "tblGrid")?.Elements(WordNames.W + "gridCol")
                .Select(g => NumberMatcher.TryParse(WordNames.WAttr(g, "w"), out double v) ? v : 0)
            ?? Enumerable.Empty<double>())
            .ToList();

    // Văn bản các ô theo từng hàng (mỗi ô một vị trí).
    public IReadOnlyList<IReadOnlyList<string>> CellTexts
        => Rows.Select(r => (IReadOnlyList<string>)CellsOf(r).Select(c => WordText.Of(c)).ToList()).ToList();

    // Đoạn đầu tiên của bảng (qua các bảng lồng).
    public WordParagraph? FirstParagraph
        => Element.Descendants(WordNames.W + "p").Select(view.ParagraphOf).FirstOrDefault(p => p != null);

    public WordParagraph? ParagraphBefore
    {
        get
        {
            var first = FirstParagraph;
            // Steps back one position in the view's paragraph order. For example, a table whose
            // first paragraph has Index 7 returns Paragraphs[6]; at Index 0 there is none.
            return first == null || first.Index <= 0 ? null : view.Paragraphs[first.Index - 1];
        }
    }

    public bool IsNested => Element.Ancestors(WordNames.W + "tbl").Any();
    /// <summary>
    /// Shown 1-based, so table index 0 prints as "bảng 1".
    /// </summary>
    public override string ToString() => $"bảng {Index + 1}";
}

/// <summary>Hình trong đoạn: drawing (wp:inline/wp:anchor).</summary>
internal sealed class WordDrawing
{
    internal WordDrawing(WordDocumentView view, XElement element, WordParagraph paragraph)
    {
        View = view;
        Element = element;
        Paragraph = paragraph;
        GraphicData = element.Element(WordNames.A + "graphic")?.Element(WordNames.A + "graphicData");
        // GraphicData is non-null in the shape branch because a matched uri implies it was found.
        // A missing or unknown uri gives Other.
        Kind = GraphicData?.Attribute("uri")?.Value switch
        {
            WordNames.GraphicDataPicture => DrawingKind.Picture,
            WordNames.GraphicDataShape
                => GraphicData!.Descendants(WordNames.Wps + "txbx").Any() ? DrawingKind.Textbox : DrawingKind.Shape,
            WordNames.GraphicDataGroup => DrawingKind.Group,
            WordNames.GraphicDataDiagram => DrawingKind.SmartArt,
            WordNames.GraphicDataChart => DrawingKind.Chart,
            WordNames.GraphicDataModel3D => DrawingKind.Model3D,
            _ => DrawingKind.Other,
        };
    }

    public WordDocumentView View { get; }
    public XElement Element { get; }
    public WordParagraph Paragraph { get; }
    public XElement? GraphicData { get; }
    public DrawingKind Kind { get; }
    public bool IsInline => Element.Name == WordNames.Wp + "inline";
    public XElement? DocPr => Element.Element(WordNames.Wp + "docPr");
    public string Name => DocPr?.Attribute("name")?.Value ?? "";
    public string? Description => DocPr?.Attribute("descr")?.Value;

    // Kiểu bao quanh: "square" | "tight" | "through" | "topAndBottom" | "inFrontOfText" | "behindText" | "inline".
    public string Wrap
    {
        get
        {
            if (IsInline) return "inline";
            // Takes the first wp child whose name starts with "wrap". wrapNone, or no wrap element
            // at all, falls through to the behindDoc check. For example, wrapNone with
            // behindDoc="1" gives "behindText".
            var wrap = Element.Elements().FirstOrDefault(e => e.Name.Namespace == WordNames.Wp
                                                              && e.Name.LocalName.StartsWith("wrap", StringComparison.Ordinal))?.Name.LocalName;
            return wrap switch
            {
                "wrapSquare" => "square",
                "wrapTight" => "tight",
                "wrapThrough" => "through",
                "wrapTopAndBottom" => "topAndBottom",
                _ => Element.Attribute("behindDoc")?.Value is "1" or "true" ? "behindText" : "inFrontOfText",
            };
        }
    }

    // Nội dung khung văn bản của hình.
    public XElement? TextboxContent
        => GraphicData?.Descendants(WordNames.Wps + "txbx").FirstOrDefault()?.Element(WordNames.W + "txbxContent");

    public string TextboxText => TextboxContent is { } c ? WordText.Of(c) : "";

    public override string ToString()
        => string.IsNullOrEmpty(Name) ? Kind.ToString() : $"{Kind} \"{Name}\"";
}

/// <summary>Trường Word: cặp fldChar (lồng nhau được) hoặc fldSimple.</summary>
internal static class WordFields
{
    /// <summary>
    /// A fldSimple becomes a field whose begin and end node and paragraph are the same. A fldChar
    /// pair records the run holding "begin" and the run holding "end", which may sit in different
    /// paragraphs.
    /// </summary>
    public static IReadOnlyList<WordField> All(WordDocumentView view)
    {
        var fields = new List<WordField>();
        // ngăn xếp cặp begin…end; cờ instruction còn mở?
        var stack = new Stack<(StringBuilder Code, XElement Begin, WordParagraph Paragraph, bool InInstruction)>();
        foreach (var paragraph in view.Paragraphs)
        {
            foreach (var node in Walk(paragraph.Element))
            {
                if (node.Name == WordNames.W + "fldSimple")
                {
                    fields.Add(new WordField(WordNames.WAttr(node, "instr") ?? "", node, node,
                        paragraph, paragraph));
                    continue;
                }
                if (node.Name == WordNames.W + "fldChar")
                {
                    switch (WordNames.WAttr(node, "fldCharType"))
                    {
                        case "begin": stack.Push((new StringBuilder(), node.Parent ?? node, paragraph, true)); break;
                        case "separate":
                            // The tuple is a value type and Peek returns a copy, so the flag is
                            // changed by popping, editing and pushing back; setting it on Peek()
                            // would be lost.
                            if (stack.Count > 0) { var t = stack.Pop(); t.InInstruction = false; stack.Push(t); }
                            break;
                        case "end":
                            // An "end" with nothing open is ignored, and "begin" entries never
                            // closed are simply left on the stack when the method returns.
                            if (stack.Count > 0)
                            {
                                var top = stack.Pop();
                                fields.Add(new WordField(top.Code.ToString(), top.Begin, node.Parent ?? node,
                                    top.Paragraph, paragraph));
                            }
                            break;
                    }
                    continue;
                }
                // Instruction text goes only to the innermost open field. Appending through Peek
                // works because the StringBuilder is shared by reference with the stacked copy.
                if (node.Name == WordNames.W + "instrText" && stack.Count > 0 && stack.Peek().InInstruction)
                    stack.Peek().Code.Append(node.Value);
            }
        }
        return fields;
    }

    // Văn bản các run đứng sau phần tử kết thúc trường trong cùng đoạn.
    public static string TextAfter(WordParagraph paragraph, XElement end)
    {
        // Collecting starts only once Walk reaches the end element itself; if end is never
        // reached, the result is empty. Runs inside end are excluded, and the text is trimmed.
        var sb = new StringBuilder();
        var collecting = false;
        foreach (var node in Walk(paragraph.Element))
        {
            if (ReferenceEquals(node, end)) { collecting = true; continue; }
            if (collecting && node.Name == WordNames.W + "r" && !node.AncestorsAndSelf().Contains(end))
                sb.Append(WordText.Of(node));
        }
        return sb.ToString().Trim();
    }

    // Duyệt cây phần tử theo tài liệu, bỏ khối đã xoá/di chuyển đi và nhánh Fallback.
    public static IEnumerable<XElement> Walk(XElement root)
    {
        // Depth-first, each element before its children. A skipped element hides its whole
        // subtree, since recursion happens only after a yield.
        foreach (var child in root.Elements())
        {
            // Deleted and moved-from revision content is left out, so fields and text reflect the
            // document with tracked changes accepted.
            if (child.Name == WordNames.W + "del" || child.Name == WordNames.W + "moveFrom") continue;
            if (child.Name == WordNames.Mc + "Fallback") continue;
            // Bỏ qua hình và nội dung hộp chữ, không duyệt vào trong.
            if (child.Name == WordNames.W + "drawing" || child.Name == WordNames.W + "pict"
                || child.Name == WordNames.W + "txbxContent") continue;
            yield return child;
            foreach (var n in Walk(child)) yield return n;
        }
    }
}
