using System.Globalization;
using System.Text;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// A cell reference: a one-based row and column, as in the conventional "B12" form.
/// </summary>
public readonly record struct CellRef(int Row, int Column) : IComparable<CellRef>
{
    /// <summary>The largest row index on a worksheet.</summary>
    public const int MaxRows = 1048576;

    /// <summary>The largest column index on a worksheet (XFD).</summary>
    public const int MaxColumns = 16384;

    /// <summary>The reference shifted by <paramref name="rows" /> and <paramref name="columns" />.</summary>
    public CellRef Offset(int rows, int columns) => new(Row + rows, Column + columns);

    /// <inheritdoc />
    public int CompareTo(CellRef other) => Row != other.Row ? Row.CompareTo(other.Row) : Column.CompareTo(other.Column);

    /// <summary>Parses a reference such as "B12" or "$C$3"; absolute markers are ignored.</summary>
    public static bool TryParse(string text, out CellRef cell)
    {
        cell = default;
        // Null text reads as empty and fails the column check below.
        var s = (text ?? "").Trim().AsSpan();

        var index = 0;
        if (index < s.Length && s[index] == '$') index++;   // an absolute column marker is irrelevant here

        var column = 0;
        var letters = index;
        while (index < s.Length && char.IsAsciiLetter(s[index]))
        {
            // Letters count in base 26 with no zero digit: "AA" is 1*26+1 = 27 and "XFD" is
            // 24*676+6*26+4 = 16384.
            column = column * 26 + (char.ToUpperInvariant(s[index]) - 'A' + 1);
            index++;
            // Checking inside the loop stops a long run of letters before the int can overflow.
            if (column > MaxColumns) return false;
        }

        if (index == letters) return false;                 // no column letters at all
        if (index < s.Length && s[index] == '$') index++;   // an absolute row marker is equally irrelevant here

        // NumberStyles.None refuses signs, spaces and separators, and the whole remainder must be
        // digits, so "B12x", "B-1" and "B0" all fail.
        if (index == s.Length || !int.TryParse(s[index..], NumberStyles.None, CultureInfo.InvariantCulture, out var row)
            || row < 1 || row > MaxRows)
            return false;
        cell = new CellRef(row, column);
        return true;
    }

    /// <summary>Parses a cell reference, throwing <see cref="FormatException" /> if the text is not one.</summary>
    public static CellRef Parse(string text) =>
        TryParse(text, out var cell) ? cell : throw new FormatException($"'{text}' is not a cell reference");

    /// <summary>The letters that label a one-based column ("A" ... "Z", "AA" ...).</summary>
    public static string ColumnName(int column)
    {
        var letters = new StringBuilder();
        // Subtracting one before each division makes up for the missing zero digit: 27 gives "AA"
        // and 26 gives "Z". Zero or less gives an empty string.
        for (var value = column; value > 0; value = (value - 1) / 26)
        {
            var digit = (value - 1) % 26;
            letters.Insert(0, (char)('A' + digit));
        }
        return letters.ToString();
    }

    /// <summary>Parses a column alone ("AA"), as used by a whole-column range. False when it is not a column.</summary>
    public static bool TryParseColumn(string text, out int column)
    {
        column = 0;
        var letters = (text ?? "").Trim().TrimStart('$');
        if (letters.Length == 0 || letters.Length > 3 || !letters.All(char.IsAsciiLetter))
            return false;
        foreach (var letter in letters)
            column = column * 26 + (char.ToUpperInvariant(letter) - 'A' + 1);
        // Three letters reach "ZZZ" (18278), which is past XFD, so the length limit alone is not
        // enough.
        return column <= MaxColumns;
    }

    /// <inheritdoc />
    public override string ToString() => ColumnName(Column) + Row.ToString(CultureInfo.InvariantCulture);
}
