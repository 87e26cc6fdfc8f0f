using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// One workbook inside the package: the workbook part, every worksheet and chart
/// sheet, shared defined names, and lazily loaded workbook-wide resources.
/// </summary>
public sealed class ExcelWorkbook
{
    public ExcelWorkbook(OpcPackageReader package)
    {
        Package = package;
        WorkbookPart = package.MainPartName;
        var workbook = package.ReadXml(WorkbookPart).Root
                       ?? throw new DocumentReadException(package.FilePath, "workbook.xml is empty");
        // The root is compared with its namespace, so a document in another schema is rejected
        // before any sheet is read.
        if (workbook.Name != Xl.Main + "workbook")
            throw new DocumentReadException(package.FilePath, "the main part is not a SpreadsheetML workbook");
        WorkbookXml = workbook;

        var relationships = package.Relationships(WorkbookPart).ToDictionary(r => r.Id);
        Sheets = workbook.Element(Xl.Main + "sheets")?.Elements(Xl.Main + "sheet")
                     .Select((sheet, index) =>
                     {
                         var rid = (string?)sheet.Attribute(Xl.R + "id") ?? "";
                         // A missing or unknown r:id leaves rel null, which gives the entry an
                         // empty part name and marks it as not a chart sheet.
                         relationships.TryGetValue(rid, out var rel);
                         // The index is the position among the sheet elements, which is what
                         // localSheetId on a defined name refers to.
                         return new SheetEntry(
                             (string?)sheet.Attribute("name") ?? "",
                             index,
                             rel?.TargetPart ?? "",
                             rel?.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartsheet",
                             (string?)sheet.Attribute("state") ?? "");
                     }).ToList() ?? [];
        DefinedNames = workbook.Element(Xl.Main + "definedNames")?.Elements(Xl.Main + "definedName")
                           .Select(n => new DefinedName(
                               (string?)n.Attribute("name") ?? "",
                               n.Attribute("localSheetId") is { } local ? Xl.Int(local.Value, 0) : (int?)null,
                               n.Value)).ToList() ?? [];

        // Shared strings, styles and theme are each read once, on first access, so a check that
        // never touches them does not parse those parts.
        sharedStrings = new Lazy<IReadOnlyList<string>>(ReadSharedStrings);
        styles = new Lazy<ExcelStyles>(() => new ExcelStyles(
            package.RelatedParts(WorkbookPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles")
                .Select(p => package.ReadXml(p).Root)
                .FirstOrDefault()));
        // When there is no theme part this yields null, and ThemeName and ThemeColors then fall
        // back to null and empty.
        theme = new Lazy<XDocument?>(() => package.RelatedParts(WorkbookPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme")
            .Select(package.ReadXml).FirstOrDefault());
    }

    public OpcPackageReader Package { get; }
    public string WorkbookPart { get; }
    public XElement WorkbookXml { get; }
    public IReadOnlyList<SheetEntry> Sheets { get; }
    public IReadOnlyList<DefinedName> DefinedNames { get; }

    private readonly Dictionary<string, ExcelWorksheet> worksheets = new(StringComparer.Ordinal);
    private readonly Lazy<IReadOnlyList<string>> sharedStrings;
    private readonly Lazy<ExcelStyles> styles;
    private readonly Lazy<XDocument?> theme;
    private IReadOnlyList<ExcelChart>? charts;

    public IReadOnlyList<string> SharedStrings => sharedStrings.Value;
    public ExcelStyles Styles => styles.Value;
    public string? ThemeName => theme.Value?.Root?.Attribute("name")?.Value;
    public ThemeColors ThemeColors =>
        theme.Value is { } themePart ? ThemeColors.Parse(themePart) : ThemeColors.Empty;

    /// <summary>The candidate workbook of the check being run.</summary>
    public static ExcelWorkbook Of(CheckContext context) =>
        context.Documents.GetOrAdd(context.DocumentPath, _ => new ExcelWorkbook(context.Package));

    /// <summary>The starting workbook, resolved against its own path.</summary>
    public static ExcelWorkbook StartOf(CheckContext context)
    {
        var package = context.StartPackage;
        // The start workbook is cached under its own path, so it never shares a cache entry with
        // the candidate document.
        return context.Documents.GetOrAdd(context.StartPath, _ => new ExcelWorkbook(package));
    }

    /// <summary>
    /// Excel's sheet-name comparison: surrounding blanks ignored, Unicode
    /// normalized, case-insensitive.
    /// </summary>
    public static bool SameSheetName(string a, string b) =>
        string.Equals(a.Trim().Normalize(), b.Trim().Normalize(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The worksheet (or chart sheet) with the given name, Excel-style.</summary>
    public SheetEntry? FindSheet(string name) => Sheets.FirstOrDefault(s => SameSheetName(s.Name, name));

    /// <summary>The parsed worksheet with the given name, or null if it is a chart sheet or missing.</summary>
    public ExcelWorksheet? FindWorksheet(string name)
    {
        var entry = FindSheet(name);
        return entry is null || entry.IsChartsheet ? null : Worksheet(entry);
    }

    /// <summary>The parsed worksheet of an entry (cached).</summary>
    public ExcelWorksheet Worksheet(SheetEntry entry)
    {
        if (entry.IsChartsheet)
            throw new InvalidOperationException(entry.Name + " is a chart sheet");
        // Worksheets are cached by part name, so repeated lookups share one parsed instance; two
        // entries pointing at the same part also share it.
        if (!worksheets.TryGetValue(entry.PartName, out var sheet))
        {
            sheet = new ExcelWorksheet(this, entry);
            worksheets[entry.PartName] = sheet;
        }
        return sheet;
    }

    /// <summary>Every parsed worksheet, in workbook order.</summary>
    public IEnumerable<ExcelWorksheet> Worksheets =>
        Sheets.Where(s => !s.IsChartsheet).Select(Worksheet);

    /// <summary>Every chart in every chart sheet and every worksheet drawing.</summary>
    public IReadOnlyList<ExcelChart> Charts => charts ??= ExcelChart.ReadAll(this);

    /// <summary>
    /// A defined name by name (ASCII case-insensitive, Excel's rule), optionally
    /// limited to one sheet; sheet-local names win over workbook-wide ones.
    /// </summary>
    public DefinedName? FindName(string name, string? sheet = null)
    {
        var candidates = DefinedNames.Where(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        // A sheet name that matches no sheet also yields a null index, so the lookup then behaves
        // as if no sheet had been given.
        var sheetIndex = sheet is null ? null : FindSheet(sheet)?.Index;
        // A sheet-local name is preferred only when its index matches the requested sheet; when no
        // sheet is given, sheetIndex is null and the first pass selects workbook-wide names, so
        // the fallback gives the same result.
        return candidates.FirstOrDefault(n => n.LocalSheetIndex == sheetIndex)
               ?? candidates.FirstOrDefault(n => n.LocalSheetIndex is null);
    }

    /// <summary>
    /// The cell range a defined name points at: A1/R1C1/sheet-qualified text, or
    /// a structured column reference into a table (<c>Sales[Amount]</c>).
    /// </summary>
    public bool TryResolveNameRange(DefinedName name, out QualifiedRef reference)
    {
        // Plain references are tried first, so text that parses as a cell range is never read as a
        // table name.
        if (QualifiedRef.TryParse(name.Text, out reference))
            return true;
        return TryResolveStructured(name.Text, out reference);
    }

    /// <summary>Resolves <c>Table[Column]</c> / <c>Table</c> against every worksheet's tables.</summary>
    public bool TryResolveStructured(string text, out QualifiedRef reference)
    {
        reference = null!;
        var trimmed = text.Trim();
        var bracket = trimmed.IndexOf('[');
        var tableName = bracket < 0 ? trimmed : trimmed[..bracket];
        foreach (var sheet in Worksheets)
        {
            var table = sheet.Tables.FirstOrDefault(t =>
                t.Name.Equals(tableName, StringComparison.OrdinalIgnoreCase) ||
                t.DisplayName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
            if (table is null) continue;
            if (bracket < 0)
            {
                reference = new QualifiedRef(sheet.Name, table.DataRange);
                return true;
            }
            // The column text is taken from just after the first '[', with trailing ']' and any
            // extra leading '[' removed, so "Sales[[Amount]]" and "Sales[Amount]" name the same
            // column.
            var column = trimmed[(bracket + 1)..].TrimEnd(']').TrimStart('[');
            var offset = table.ColumnIndex(column);
            // An unknown column fails the whole lookup at once, even if a later worksheet has a
            // table of the same name with that column.
            if (offset < 0) return false;
            var data = table.DataRange;
            // The column offset is added to the table's own first column, while the rows come from
            // the data range, so a column reference never includes the header row.
            var single = new RangeRef(new CellRef(data.Start.Row, table.Ref.Start.Column + offset),
                new CellRef(data.End.Row, table.Ref.Start.Column + offset));
            reference = new QualifiedRef(sheet.Name, single);
            return true;
        }
        return false;
    }

    private IReadOnlyList<string> ReadSharedStrings()
    {
        var sharedPart = Package.RelatedParts(WorkbookPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings").FirstOrDefault();
        return sharedPart is null
            ? (IReadOnlyList<string>)Array.Empty<string>()
            : Package.ReadXml(sharedPart).Root?.Elements(Xl.Main + "si").Select(RichText).ToList() ?? [];
    }

    /// <summary>A shared-string item's text: plain runs and rich-text runs, with _xHHHH_ escapes decoded.</summary>
    internal static string RichText(XElement stringItem)
    {
        var plain = stringItem.Element(Xl.Main + "t");
        // A plain t element takes precedence; its rich-text runs are ignored even when both are
        // present.
        if (plain is not null) return DecodeEscapes(plain.Value);
        return DecodeEscapes(string.Concat(stringItem.Elements(Xl.Main + "r")
            .Select(r => r.Element(Xl.Main + "t")?.Value ?? "")));
    }

    /// <summary>
    /// OpenXML encodes code units Excel cannot store natively as
    /// <c>_xHHHH_</c>; these are decoded on read.
    /// </summary>
    internal static string DecodeEscapes(string text)
    {
        // This check skips the regex for the common case of text with no escapes.
        if (!text.Contains("_x", StringComparison.Ordinal)) return text;
        // Each match becomes one UTF-16 code unit, so a surrogate pair arrives as two escapes and
        // is rebuilt from both. The one-second timeout caps regex time on very long input.
        return Regex.Replace(text, @"_x([0-9A-Fa-f]{4})_", m =>
            ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString(),
            RegexOptions.None, TimeSpan.FromSeconds(1));
    }
}
