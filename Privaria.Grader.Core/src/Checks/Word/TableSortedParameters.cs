namespace Privaria.Grader.Core.Checks.Word;

public sealed record SortKey
{
    public string?                 Column      { get; init; }
    public int?                    ColumnIndex { get; init; }
    public bool                    Descending  { get; init; }
}

public sealed record TableSortedParameters : IValidatableParameters
{
    public TableLocator Table { get; init; }
    public required IReadOnlyList<SortKey> Keys { get; init; }

    public bool HeaderRow { get; init; } = true;

    /// <summary>
    /// An empty key list gives a single error; otherwise each key setting both or neither of column
    /// and columnIndex, or a columnIndex below 1, adds one message.
    /// </summary>
    public IEnumerable<string> Validate() =>
        Keys.Count == 0
            ? ["keys must not be empty"]
            : Keys.Where(k => (k.Column is null) == (k.ColumnIndex is null))
                  .Select(_ => "each key needs column or columnIndex")
                  .Concat(Keys.Where(k => k.ColumnIndex is < 1).Select(_ => "columnIndex is 1-based"));
}
