/*
 * Wraps one worksheet part of a workbook package and exposes its cells and sheet-level markup to
 * the checks. The part's XML is loaded once in the constructor. Cells and table parts are parsed
 * lazily on first use and then cached, while every other property re-reads the XML on each access.
 * ReadCells infers missing row and column numbers, expands shared and array formulas, and converts
 * raw values through ReadValue using the workbook's shared strings. Parts linked by relationship
 * id are resolved against this sheet's relationships in the package.
 */
using System.Xml.Linq;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>One worksheet: its cells, and the markup that cells don't live in.</summary>
public sealed class ExcelWorksheet
{
    // x14 extensions are identified by GUID.
    private const string SparklineExtension = "{05C60535-1F16-4fd2-B633-F4F36F0B64E0}";

    private readonly ExcelWorkbook workbook;
    /// <summary>
    /// Built by ReadCells on first access and then reused; it is keyed by address, so a repeated
    /// address keeps the last cell read.
    /// </summary>
    private readonly Lazy<Dictionary<CellRef, ExcelCell>> cells;
    private readonly Lazy<IReadOnlyList<ExcelTable>> tables;

    internal ExcelWorksheet(ExcelWorkbook workbook, SheetEntry entry)
    {
        this.workbook = workbook;
        Entry = entry;
        // Loaded eagerly, so a part with no root element fails here with the package path rather
        // than on a later property read.
        Root = workbook.Package.ReadXml(entry.PartName).Root
            ?? throw new DocumentReadException(workbook.Package.FilePath, $"{entry.PartName} is empty");
        cells = new Lazy<Dictionary<CellRef, ExcelCell>>(ReadCells);
        // Each tablePart's r:id goes through RelatedPart. Ids that are missing, unknown or
        // external give null and are dropped by OfType, and a sheet without tableParts gets an
        // empty list.
        tables = new Lazy<IReadOnlyList<ExcelTable>>(() =>
            Root.Element(Xl.Main + "tableParts")?
                .Elements(Xl.Main + "tablePart")
                .Select(t => RelatedPart(t.Attribute(Xl.R + "id")?.Value))
                .OfType<string>()
                .Select(part => new ExcelTable(part, workbook.Package.ReadXml(part).Root))
                .ToList() ?? []);
    }

    public SheetEntry Entry { get; }
    public string Name => Entry.Name;
    public ExcelWorkbook Workbook => workbook;
    public XElement Root { get; }

    /// <summary>Every cell that exists.</summary>
    public IReadOnlyCollection<ExcelCell> Cells => cells.Value.Values;

    public IReadOnlyList<ExcelTable> Tables => tables.Value;

    public ExcelCell? Cell(CellRef cell) => cells.Value.GetValueOrDefault(cell);

    public CellValue Value(CellRef cell) => Cell(cell)?.Value ?? CellValue.Blank;

    /// <summary>
    /// The view with workbookViewId 0 (a missing attribute counts as 0), or else the first view.
    /// </summary>
    public XElement? SheetView
    {
        get
        {
            var views = Root.Element(Xl.Main + "sheetViews");
            return views?.Elements(Xl.Main + "sheetView")
                    .FirstOrDefault(v => Xl.Int(v.Attribute("workbookViewId")?.Value) == 0)
                ?? views?.Element(Xl.Main + "sheetView");
        }
    }

    /// <summary>
    /// Recomputed on every access. Rows are keyed only by their own r attribute, not by the
    /// position-based numbering that ReadCells falls back to.
    /// </summary>
    public IReadOnlySet<int> HiddenRows => Root.Element(Xl.Main + "sheetData")?
        .Elements(Xl.Main + "row")
        .Where(r => Xl.IsTrue(r.Attribute("hidden")?.Value))
        .Select(r => Xl.Int(r.Attribute("r")?.Value))
        .ToHashSet() ?? [];

    public IReadOnlyList<ColumnInfo> Columns => Root.Element(Xl.Main + "cols")?
        .Elements(Xl.Main + "col")
        .Select(c => new ColumnInfo(
            Xl.Int(c.Attribute("min")?.Value),
            Xl.Int(c.Attribute("max")?.Value),
            Xl.Double(c.Attribute("width")?.Value),
            Xl.IsTrue(c.Attribute("customWidth")?.Value),
            Xl.IsTrue(c.Attribute("hidden")?.Value)))
        .ToList() ?? [];

    /// <summary>
    /// Takes the first col element whose min..max span covers the 1-based column; for example, min
    /// 2 and max 4 matches column 3. Columns is rebuilt from the XML on each call.
    /// </summary>
    public ColumnInfo? Column(int column) => Columns.FirstOrDefault(c => c.Min <= column && column <= c.Max);

    /// <summary>
    /// Entries whose ref does not parse as a range are skipped rather than failing the read.
    /// </summary>
    public IReadOnlyList<RangeRef> MergedCells => Root.Element(Xl.Main + "mergeCells")?
        .Elements(Xl.Main + "mergeCell")
        .Select(m => RangeRef.TryParse(m.Attribute("ref")?.Value, out var r) ? r : (RangeRef?)null)
        .OfType<RangeRef>()
        .ToList() ?? [];

    /// <summary>Standard conditional formatting rules, followed by the x14 extension rules.</summary>
    public IReadOnlyList<ConditionalRule> ConditionalRules
    {
        get
        {
            // Standard rules take their range from the sqref attribute of the enclosing
            // conditionalFormatting, and the false flag marks them as standard rather than
            // extension rules.
            var standard = Root.Elements(Xl.Main + "conditionalFormatting")
                .SelectMany(cf => cf.Elements(Xl.Main + "cfRule")
                    .Select(rule => new ConditionalRule(
                        RangeRef.ParseList(cf.Attribute("sqref")?.Value), rule, false)));

            // Extension rules keep their range in an xm:sqref child element instead and are
            // flagged true. They are gathered from every ext element, whatever its uri.
            var x14 = Extensions(Xl.X14 + "conditionalFormattings")
                .SelectMany(cfs => cfs.Elements(Xl.X14 + "conditionalFormatting"))
                .SelectMany(cf => cf.Elements(Xl.X14 + "cfRule")
                    .Select(rule => new ConditionalRule(
                        RangeRef.ParseList(cf.Element(Xl.Xm + "sqref")?.Value), rule, true)));

            return standard.Concat(x14).ToList();
        }
    }

    /// <summary>
    /// Only ext elements whose uri equals the sparkline GUID, ignoring case, are searched. A group
    /// without a type attribute is taken as a line group.
    /// </summary>
    public IReadOnlyList<SparklineGroup> SparklineGroups => Root.Element(Xl.Main + "extLst")?
        .Elements(Xl.Main + "ext")
        .Where(e => string.Equals(e.Attribute("uri")?.Value, SparklineExtension, StringComparison.OrdinalIgnoreCase))
        .SelectMany(e => e.Descendants(Xl.X14 + "sparklineGroup"))
        .Select(g => new SparklineGroup(
            g.Attribute("type")?.Value ?? "line",
            g.Descendants(Xl.X14 + "sparkline")
                .Select(s =>
                {
                    // The raw formula text is kept alongside the parsed reference, so a source
                    // that is not a single qualified reference is still available. A location that
                    // fails to parse becomes default(CellRef).
                    var data = s.Element(Xl.Xm + "f")?.Value ?? "";
                    return new Sparkline(
                        CellRef.TryParse(s.Element(Xl.Xm + "sqref")?.Value, out var pos) ? pos : default,
                        QualifiedRef.TryParse(data, out var qualified) ? qualified : null,
                        data);
                })
                .ToList()))
        .ToList() ?? [];

    public IReadOnlyList<Hyperlink> Hyperlinks
    {
        get
        {
            // The sheet's relationships are indexed by Id, and ToDictionary throws if two of them
            // share an Id. Unlike RelatedPart, this lookup keeps external relationships, so links
            // to outside targets keep their target.
            var relationships = workbook.Package.Relationships(Entry.PartName).ToDictionary(r => r.Id);
            // A hyperlink whose ref does not parse is dropped. One without r:id, or with an
            // unknown id, gets a null target and can still carry an in-workbook location.
            return Root.Element(Xl.Main + "hyperlinks")?
                .Elements(Xl.Main + "hyperlink")
                .Select(h => RangeRef.TryParse(h.Attribute("ref")?.Value, out var range)
                    ? new Hyperlink(
                        range,
                        h.Attribute(Xl.R + "id") is { } id && relationships.TryGetValue(id.Value, out var rel) ? rel.Target : null,
                        h.Attribute("location")?.Value,
                        h.Attribute("tooltip")?.Value,
                        h.Attribute("display")?.Value)
                    : null)
                .OfType<Hyperlink>()
                .ToList() ?? [];
        }
    }

    /// <summary>Where the sheet's drawing part is, if it has one.</summary>
    public string? DrawingPart => RelatedPart(Root.Element(Xl.Main + "drawing")?.Attribute(Xl.R + "id")?.Value);

    public XElement? AutoFilter => Root.Element(Xl.Main + "autoFilter");

    /// <summary>Cells with something in them — a value or a formula — sorted by address.</summary>
    public IEnumerable<ExcelCell> NonEmptyCells(RangeRef? within = null) => cells.Value.Values
        .Where(c => (c.HasFormula || !c.Value.IsBlank) && (within is null || within.Value.Contains(c.Ref)))
        .OrderBy(c => c.Ref);

    /// <summary>
    /// Collects matching children from every ext element regardless of its uri; a sheet without
    /// extLst yields an empty sequence.
    /// </summary>
    public IEnumerable<XElement> Extensions(XName content) => Root.Element(Xl.Main + "extLst")?
        .Elements(Xl.Main + "ext")
        .SelectMany(e => e.Elements(content))
        ?? [];

    /// <summary>
    /// Resolves a relationship id of this sheet to the internal part it targets. A null id, an
    /// unknown id and an external target all give null.
    /// </summary>
    private string? RelatedPart(string? relationshipId)
    {
        if (relationshipId is null) return null;
        return workbook.Package.Relationships(Entry.PartName)
            .FirstOrDefault(r => r.Id == relationshipId && !r.IsExternal)?.TargetPart;
    }

    /// <summary>
    /// Walks sheetData once in document order. It defers two steps that need the whole sheet:
    /// shared-formula followers need their origin's formula, and array blocks need every cell in
    /// the block to exist first.
    /// </summary>
    private Dictionary<CellRef, ExcelCell> ReadCells()
    {
        var result = new Dictionary<CellRef, ExcelCell>();
        var shared = new Dictionary<string, (CellRef Origin, ExcelFormula Formula)>();
        var followers = new List<(CellRef Ref, string Si, CellValue Value, int Style)>();
        var arrays = new List<(RangeRef Range, ExcelFormula Formula)>();

        var data = Root.Element(Xl.Main + "sheetData");
        if (data is null) return result;

        var row = 0;
        foreach (var r in data.Elements(Xl.Main + "row"))
        {
            // A row without an r attribute is numbered one past the previous row; for example, a
            // row with r=3 followed by one with no r gives 4. An unparsable r also falls back to
            // row + 1.
            row = r.Attribute("r") is { } attr ? Xl.Int(attr.Value, row + 1) : row + 1;
            var column = 0;
            foreach (var c in r.Elements(Xl.Main + "c"))
            {
                // A cell whose r is missing or unparsable sits one column to the right of the
                // previous cell in its row, starting from column 1; for example, after B5 it
                // becomes C5.
                var cellRef = CellRef.TryParse(c.Attribute("r")?.Value, out var parsed) ? parsed : new CellRef(row, column + 1);
                column = cellRef.Column;

                var value = ReadValue(c);
                var style = Xl.Int(c.Attribute("s")?.Value);
                var f = c.Element(Xl.Main + "f");
                ExcelFormula? formula = null;

                if (f is not null)
                {
                    var type = f.Attribute("t")?.Value;
                    // A shared formula with no si attribute falls through to the else branch and
                    // is parsed as an ordinary formula.
                    if (type == "shared" && f.Attribute("si")?.Value is { } si)
                    {
                        // The origin of a shared group carries the formula text. Registering it
                        // under si lets followers anywhere in the sheet reuse it.
                        if (f.Value.Length > 0)
                        {
                            formula = ExcelFormula.Parse(f.Value);
                            shared[si] = (cellRef, formula);
                        }
                        else
                        {
                            // Expanded below, once the origin has been read.
                            followers.Add((cellRef, si, value, style));
                            // continue skips the add below, so a follower enters result only once
                            // its formula is known.
                            continue;
                        }
                    }
                    else
                    {
                        formula = ExcelFormula.Parse(f.Value);
                        if (type == "array" && RangeRef.TryParse(f.Attribute("ref")?.Value, out var block))
                            arrays.Add((block, formula));
                    }
                }

                result[cellRef] = new ExcelCell(cellRef, value, style, formula);
            }
        }

        // Shared-formula followers carry no text of their own; each gets the origin's formula
        // shifted by its offset from the origin.
        foreach (var follower in followers)
        {
            // The origin's formula is shifted by the follower's row and column offset; for
            // example, an origin at C2 and a follower at C5 give a shift of (3, 0). A follower
            // whose si has no origin still gets a formula, parsed from empty text.
            var formula = shared.TryGetValue(follower.Si, out var o)
                ? o.Formula.Shift(follower.Ref.Row - o.Origin.Row, follower.Ref.Column - o.Origin.Column)
                : ExcelFormula.Parse("");
            result[follower.Ref] = new ExcelCell(
                follower.Ref,
                follower.Value,
                follower.Style,
                formula);
        }

        // Cells inside an array formula's block that exist but have no formula of their own
        // take the block's formula.
        foreach (var (block, formula) in arrays)
        {
            // Only cells present in sheetData are filled, so block cells the file omits are not
            // created. Cells that have their own formula, such as the block's anchor, are left
            // alone.
            foreach (var cellRef in block.Cells().Where(c => result.TryGetValue(c, out var existing) && existing.Formula is null))
                result[cellRef] = result[cellRef] with { Formula = formula };
        }

        return result;
    }

    /// <summary>
    /// Turns a cell's t attribute and v text into a CellValue; a missing t is read as a number.
    /// </summary>
    private CellValue ReadValue(XElement c)
    {
        var type = c.Attribute("t")?.Value ?? "n";
        var raw = c.Element(Xl.Main + "v")?.Value;

        switch (type)
        {
            case "s":
            {
                // An unparsable index becomes -1, so both it and any index past the end of the
                // shared-string table give blank instead of throwing.
                var index = Xl.Int(raw, -1);
                var strings = workbook.SharedStrings;
                return index >= 0 && index < strings.Count ? CellValue.Of(strings[index]) : CellValue.Blank;
            }
            case "inlineStr":
                // An inlineStr cell without an is element reads as an empty string, not as blank.
                return c.Element(Xl.Main + "is") is { } rich
                    ? CellValue.Of(ExcelWorkbook.RichText(rich))
                    : CellValue.Of("");
            case "str":
                return CellValue.Of(ExcelWorkbook.DecodeEscapes(raw ?? ""));
            case "b":
                // Any value other than 1 reads as false; only a missing v is blank.
                return raw is null ? CellValue.Blank : CellValue.Of(raw == "1");
            case "e":
                return CellValue.Error(raw ?? "#N/A");
            // This branch also covers types not named above. Text that does not parse as a number
            // is kept as a string.
            default:
                // A missing or empty v is blank.
                if (string.IsNullOrEmpty(raw)) return CellValue.Blank;
                return Xl.Double(raw) is { } n ? CellValue.Of(n) : CellValue.Of(raw);
        }
    }
}
