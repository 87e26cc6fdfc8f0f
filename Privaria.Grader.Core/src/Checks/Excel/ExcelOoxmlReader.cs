using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

public sealed record ExcelTableColumn(string Name, string? TotalsRowFunction, string? CalculatedColumnFormula);

public sealed record SheetEntry(string Name, int Index, string PartName, bool IsChartsheet, string State)
{
    /// <summary>
    /// An empty State counts as visible; any other value means hidden.
    /// </summary>
    public bool IsVisible => State is "" or "visible";

}

/// <summary>The SpreadsheetML namespaces and the invariant attribute parsers the reader uses.</summary>
public static class Xl
{
    public static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    public static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    public static readonly XNamespace X14 = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main";
    public static readonly XNamespace Xm = "http://schemas.microsoft.com/office/excel/2006/main";
    public static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
    public static readonly XNamespace C = "http://schemas.openxmlformats.org/drawingml/2006/chart";
    public static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
    public static readonly XNamespace Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>An integer attribute; missing or unreadable text gives <paramref name="fallback"/>.</summary>
    public static int Int(string? text, int fallback = 0) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;

    /// <summary>A numeric attribute, or null when it is missing or not a number.</summary>
    public static double? Double(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>An xsd:boolean attribute: "1" and "true" are true; a missing one is the default.</summary>
    public static bool IsTrue(string? text, bool defaultWhenMissing = false) =>
        text is null ? defaultWhenMissing : text.Trim() is "1" or "true" or "True";
}

/// <summary>A table part (ListObject): its area, header and totals rows, columns and style.</summary>
public sealed class ExcelTable
{
    public ExcelTable(string partName, XElement? root)
    {
        Name = root?.Attribute("name")?.Value ?? "";
        DisplayName = root?.Attribute("displayName")?.Value ?? Name;
        Ref = RangeRef.TryParse(root?.Attribute("ref")?.Value ?? "", out var area) ? area : default;
        // A missing headerRowCount means the table has its one header row.
        HeaderRowCount = Xl.Int(root?.Attribute("headerRowCount")?.Value, 1);
        TotalsRowCount = Xl.Int(root?.Attribute("totalsRowCount")?.Value, 0);
        AutoFilter = root?.Element(Xl.Main + "autoFilter");
        StyleInfo = root?.Element(Xl.Main + "tableStyleInfo");
        Columns = root?.Element(Xl.Main + "tableColumns")?.Elements(Xl.Main + "tableColumn")
            .Select(c => new ExcelTableColumn(
                c.Attribute("name")?.Value ?? "",
                c.Attribute("totalsRowFunction")?.Value,
                c.Element(Xl.Main + "calculatedColumnFormula")?.Value))
            .ToList() ?? [];
    }

    public string Name { get; }
    public string DisplayName { get; }
    public RangeRef Ref { get; }
    public int HeaderRowCount { get; }
    public int TotalsRowCount { get; }
    public XElement? AutoFilter { get; }
    public XElement? StyleInfo { get; }
    public IReadOnlyList<ExcelTableColumn> Columns { get; }

    /// <summary>The table's area without its header and totals rows.</summary>
    public RangeRef DataRange => new(
        new CellRef(Ref.Start.Row + HeaderRowCount, Ref.Start.Column),
        new CellRef(Ref.End.Row - TotalsRowCount, Ref.End.Column));

    /// <summary>The 0-based position of the column with this header (trimmed, any case), or -1.</summary>
    public int ColumnIndex(string header)
    {
        for (var i = 0; i < Columns.Count; i++)
            if (string.Equals(Columns[i].Name.Trim(), header.Trim(), StringComparison.OrdinalIgnoreCase))
                return i;
        return -1;
    }

    /// <summary>The sheet column of the 0-based table column <paramref name="i"/>.</summary>
    public int SheetColumn(int i) => Ref.Start.Column + i;
}

/// <summary>One conditional formatting rule with the ranges it covers; x14 rules are marked.</summary>
public sealed record ConditionalRule(IReadOnlyList<RangeRef> Ranges, XElement Rule, bool IsX14)
{
    /// <summary>The rule's type attribute (cellIs, iconSet, ...).</summary>
    public string? Type => Rule.Attribute("type")?.Value;
}

/// <summary>A sparkline group: its type (line, column, stacked) and its sparklines.</summary>
public sealed record SparklineGroup(string Type, IReadOnlyList<Sparkline> Sparklines);

/// <summary>One sparkline: the cell it sits in and the data it draws.</summary>
public sealed record Sparkline(CellRef Location, QualifiedRef? Source, string Formula);

/// <summary>A hyperlink on a cell range: an external target (from its relationship) or a location.</summary>
public sealed record Hyperlink(RangeRef Range, string? Target, string? Location, string? Tooltip, string? Display);
