using System.Globalization;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// An axis-aligned rectangle of cells, normalised so <see cref="Start" /> is always the top-left
/// and <see cref="End" /> the bottom-right.
/// </summary>
public readonly record struct RangeRef(CellRef Start, CellRef End)
{
    /// <summary>How many rows the range spans.</summary>
    public int Rows => End.Row - Start.Row + 1;

    /// <summary>How many columns the range spans.</summary>
    public int Columns => End.Column - Start.Column + 1;

    /// <summary>How many cells the range covers (900 for A1:J90).</summary>
    public int Count => Rows * Columns;

    /// <summary>Whether the range covers exactly one cell.</summary>
    public bool IsSingleCell => Start == End;

    /// <summary>Whether <paramref name="cell" /> lies inside the range (corners included).</summary>
    public bool Contains(CellRef cell) =>
        cell.Row >= Start.Row && cell.Row <= End.Row && cell.Column >= Start.Column && cell.Column <= End.Column;

    /// <summary>Whether <paramref name="other" /> lies entirely within this range.</summary>
    public bool Contains(RangeRef other) => Contains(other.Start) && Contains(other.End);

    /// <summary>Whether the two ranges share at least one cell.</summary>
    public bool Intersects(RangeRef other) =>
        Start.Row <= other.End.Row && other.Start.Row <= End.Row
        && Start.Column <= other.End.Column && other.Start.Column <= End.Column;

    /// <summary>Each cell in the range, left to right then top to bottom.</summary>
    public IEnumerable<CellRef> Cells()
    {
        // Row-major order, which is also ascending CompareTo order. A whole-column range yields
        // 1048576 cells for each column.
        for (var row = Start.Row; row <= End.Row; row++)
            for (var column = Start.Column; column <= End.Column; column++)
                yield return new CellRef(row, column);
    }

    /// <summary>This range shifted by <paramref name="rows" /> and <paramref name="columns" />.</summary>
    public RangeRef Offset(int rows, int columns) => new(Start.Offset(rows, columns), End.Offset(rows, columns));

    /// <summary>
    /// Parses a range such as "A1:J90" or a single cell "B5"; colons with absolute markers are
    /// accepted ("$A$1:$J$90"). <see langword="false" /> when the text is not one. Whole-column
    /// ranges ("A:D", and "b:b" for a single column) may be refused - a rule area means the file
    /// <em>area</em>, not a column.
    /// </summary>
    public static bool TryParse(string text, out RangeRef range, bool allowColumns = true)
    {
        range = default;
        var trimmed = (text ?? "").Trim();
        // More than one colon fails. Without a colon both parts are the same text, so "B5" becomes
        // B5:B5 and a lone "B" becomes a whole column.
        var parts = trimmed.Split(':');
        if (parts.Length > 2 || trimmed.Length == 0) return false;
        var other = parts[^1];

        // Cells are tried before columns, so "A1:B3" never reaches the column test, and a mixed
        // pair like "A1:B" matches neither.
        if (CellRef.TryParse(parts[0], out var start) && CellRef.TryParse(other, out var end))
        {
            // Corners may come in any order: "J90:A1" and "A90:J1" both give A1:J90.
            range = Ordered(start, end);
            return true;
        }
        if (allowColumns && CellRef.TryParseColumn(parts[0], out var leftColumn) && CellRef.TryParseColumn(other, out var rightColumn))
        {
            // A column range runs over every row: "A:D" is A1:D1048576, which is 4194304 cells.
            range = Ordered(new CellRef(1, leftColumn), new CellRef(CellRef.MaxRows, rightColumn));
            return true;
        }

        // Entire rows, "1:5" and "$2:$4".
        if (parts.Length == 2
            && int.TryParse(parts[0].TrimStart('$'), NumberStyles.None, CultureInfo.InvariantCulture, out var startRow)
            && int.TryParse(other.TrimStart('$'), NumberStyles.None, CultureInfo.InvariantCulture, out var endRow)
            && startRow is >= 1 and <= CellRef.MaxRows && endRow is >= 1 and <= CellRef.MaxRows)
        {
            range = Ordered(new CellRef(Row: startRow, Column: 1), new CellRef(endRow, CellRef.MaxColumns));
            return true;
        }
        return false;
    }

    /// <summary>Parses a range, throwing <see cref="FormatException" /> if the text is not one.</summary>
    public static RangeRef Parse(string text) =>
        TryParse(text, out var range) ? range : throw new FormatException($"'{text}' is not a range reference");

    /// <summary>
    /// Parses a space-separated list of ranges, skipping anything that is not one
    /// (where="A1:B3 C7" checks both areas).
    /// </summary>
    public static IReadOnlyList<RangeRef> ParseList(string text)
    {
        // Only spaces separate items, so "A1:B3,C7" is one token that fails and is dropped. Null
        // or blank text gives an empty list.
        return (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => TryParse(part, out var range) ? range : (RangeRef?)null)
            .OfType<RangeRef>()
            .ToList();
    }

    /// <summary>
    /// Minimum and maximum are taken per axis rather than per corner, so the result is the bounding
    /// rectangle of the two cells.
    /// </summary>
    private static RangeRef Ordered(CellRef a, CellRef b) => new(
        new CellRef(Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column)),
        new CellRef(Math.Max(a.Row, b.Row), Math.Max(a.Column, b.Column)));

    /// <inheritdoc />
    public override string ToString() => IsSingleCell ? Start.ToString() : $"{Start}:{End}";
}

/// <summary>
/// A range that may name a sheet: "A1:B3", "Sheet2!A1", "'New results'!B3" or
/// "'[Data 2024.xlsx]Sheet1'!$C$3" (the workbook qualifier is accepted and disregarded).
/// <paramref name="Sheet" /> is <see langword="null" /> for an unqualified range, which then
/// matches a range on any sheet.
/// </summary>
public sealed record QualifiedRef(string? Sheet, RangeRef Range)
{
    /// <summary>Parses a possibly sheet-qualified range; <see langword="false" /> when the text is not one.</summary>
    public static bool TryParse(string text, out QualifiedRef? reference)
    {
        reference = null;
        // Every leading "=" is removed, not just one.
        var rest = (text ?? "").Trim().TrimStart('='); // a conditional formatting key carries the "="
        if (rest.Length == 0) return false;

        string? sheet = null;
        // The last '!' is the separator because the range never contains one, so a '!' inside a
        // quoted sheet name stays with the sheet.
        var bang = rest.LastIndexOf('!');
        if (bang >= 0)
        {
            sheet = rest[..bang];
            rest = rest[(bang + 1)..];
            if (sheet.Length >= 2 && sheet[0] == '\'' && sheet[^1] == '\'')
                sheet = sheet[1..^1].Replace("''", "'"); // a quoted name escapes a quote by doubling it
            // The workbook is stripped after unquoting because its brackets sit inside the quotes:
            // "'[Data 2024.xlsx]Sheet1'" gives "Sheet1".
            sheet = StripWorkbook(sheet);
        }
        // Whole-column or -row ranges stay valid here: a conditional formatting key
        // may read 'Per site results'!Q:Q.
        return RangeRef.TryParse(rest, out var range) ? (reference = new QualifiedRef(sheet, range)) is not null : false;
    }

    /// <summary>Drops the "[Data 2024.xlsx]" part of an external-workbook reference.</summary>
    public static string StripWorkbook(string sheet)
    {
        // Everything up to the last ']' is dropped. A name with no ']' comes back unchanged.
        var close = sheet.LastIndexOf(']');
        return close < 0 ? sheet : sheet[(close + 1)..];
    }

    /// <summary>Whether this area stands for the same cells as <paramref name="other" />.</summary>
    public bool SameAs(QualifiedRef other) =>
        Range == other.Range && (Sheet is null || other.Sheet is null || ExcelWorkbook.SameSheetName(Sheet, other.Sheet));

    /// <inheritdoc />
    public override string ToString() => Sheet is null ? Range.ToString() : $"'{Sheet}'!{Range}";
}

/// <summary>
/// The parameters of the number-format-decimals check: the cells must be shown with at most
/// <see cref="Decimals" /> decimals.
/// </summary>
public sealed record NumberFormatDecimalsParameters : SheetRangeParameters
{
    /// <summary>The most decimals the cells may be shown with; no more than 30.</summary>
    public required int Decimals { get; init; }

    /// <inheritdoc />
    public override IEnumerable<string> Validate() =>
        base.Validate().Concat(Decimals is < 0 or > 30
            ? ["decimals must be between 0 and 30"]
            : []);
}
