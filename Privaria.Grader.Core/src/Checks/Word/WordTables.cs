using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Grid arithmetic for <see cref="WordTable"/>: how many grid columns a cell and a table span.</summary>
internal static class WordTables
{
    /// <summary>The cell's w:gridSpan; a missing or unreadable value spans one column.</summary>
    public static int Span(XElement tc)
        => int.TryParse(WordNames.Val(tc.Element(WordNames.W + "tcPr")?.Element(WordNames.W + "gridSpan")), out int span) && span > 0
            ? span
            : 1;

    /// <summary>The number of w:gridCol; without a grid, the widest row's sum of spans.</summary>
    public static int ColumnCount(WordTable table)
    {
        int grid = table.Element.Element(WordNames.W + "tblGrid")?.Elements(WordNames.W + "gridCol").Count() ?? 0;
        return grid > 0 ? grid : table.Rows.Select(r => WordTable.CellsOf(r).Sum(Span)).DefaultIfEmpty(0).Max();
    }
}
