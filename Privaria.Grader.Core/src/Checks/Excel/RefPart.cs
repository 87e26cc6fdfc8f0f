using System.Globalization;

namespace Privaria.Grader.Core.Checks.Excel;

// One side of a reference as the user wrote it: row and column plus their $-anchors.
public readonly record struct RefPart(int Row, bool RowAbsolute, int Column, bool ColumnAbsolute)
{
    // Relative parts shift, anchored parts hold, a part pushed before the first row or column becomes -1.
    public RefPart Shift(int rows, int columns)
    {
        // Zero means the part has no row, as in a whole-column range, so it stays zero instead of
        // shifting.
        int row = RowAbsolute || Row == 0 ? Row : Row + rows;
        int col = ColumnAbsolute || Column == 0 ? Column : Column + columns;
        // Row 2 shifted by -5 gives -3, which is stored as -1 so that IsValid rejects it.
        return new RefPart(Row != 0 && row < 1 ? -1 : row, RowAbsolute,
                           Column != 0 && col < 1 ? -1 : col, ColumnAbsolute);
    }

    // A whole-column or whole-row range carries only one coordinate; zero means no limit.
    public bool IsValid => Row is >= 0 and <= CellRef.MaxRows && Column is >= 0 and <= CellRef.MaxColumns
        && (Row > 0 || Column > 0);

    public override string ToString()
        => (Column > 0 ? (ColumnAbsolute ? "$" : "") + CellRef.ColumnName(Column) : "")
         + (Row > 0 ? (RowAbsolute ? "$" : "") + Row.ToString(CultureInfo.InvariantCulture) : "");
}
