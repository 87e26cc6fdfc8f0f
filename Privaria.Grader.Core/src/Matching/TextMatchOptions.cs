namespace Privaria.Grader.Core.Matching;

/// <summary>
/// Normalizations applied to both sides before comparison. Trim, whitespace collapsing and
/// quote normalization are on by default; case and dollar handling are opt-in.
/// </summary>
public record TextMatchOptions
{
    /// <summary>
    /// The shared Default instance can be reused because every property is init-only; derive
    /// variants with a with-expression.
    /// </summary>
    public static TextMatchOptions Default { get; } = new();

    public bool Trim { get; init; } = true;
    public bool CollapseWhitespace { get; init; } = true;
    public bool IgnoreCase { get; init; }
    public bool NormalizeQuotes { get; init; } = true;

    /// <summary>
    /// Excel's presentational <c>$</c> — two sheets holding the same number as
    /// <c>$1,234</c> and <c>1234</c> are the same answer. Off by default.
    /// </summary>
    public bool StripDollar { get; init; }
}
