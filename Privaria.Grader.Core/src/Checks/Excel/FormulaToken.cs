namespace Privaria.Grader.Core.Checks.Excel;

public sealed record FormulaToken(FormulaTokenKind Kind, string Text)
{
    public string? Sheet { get; init; }

    public string Prefix { get; init; } = "";

    public RefPart First { get; init; }

    public RefPart? Second { get; init; }

    public string FunctionName => Kind == FormulaTokenKind.Function ? StripFunctionPrefix(Text).ToUpperInvariant() : "";

    // Excel stores newer functions with prefixes the ribbon never shows; dropping them lets the
    // name be compared as the user typed it.
    internal static string StripFunctionPrefix(string name)
    {
        // Prefixes are stripped in sequence, so "_xlfn._xlws.SORT" loses "_xlfn." and then
        // "_xlws.", ending as "SORT".
        foreach (string prefix in new[] { "_xlfn.", "_xlws.", "_xlfn._xlws." })
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                name = name[prefix.Length..];
        return name;
    }

    // The range a reference points at, whole-column and whole-row ends defaulted to their full extent.
    public RangeRef Range
    {
        get
        {
            RefPart b = Second ?? First;
            var first = new CellRef(First.Row == 0 ? 1 : First.Row, First.Column == 0 ? 1 : First.Column);
            // For a whole-column "C:C", both parts have row zero, so the range spans rows 1 to
            // 1048576 of column 3.
            var last = new CellRef(b.Row == 0 ? CellRef.MaxRows : b.Row,
                                   b.Column == 0 ? CellRef.MaxColumns : b.Column);
            // Min and Max order the corners, so B5:A1 yields A1:B5.
            return new RangeRef(new CellRef(Math.Min(first.Row, last.Row), Math.Min(first.Column, last.Column)),
                                new CellRef(Math.Max(first.Row, last.Row), Math.Max(first.Column, last.Column)));
        }
    }
}
