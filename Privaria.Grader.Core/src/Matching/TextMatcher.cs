using System.Text;

namespace Privaria.Grader.Core.Matching;

/// <summary>
/// Text comparison under <see cref="TextMatchOptions"/>: both sides are normalised the same way,
/// then compared ordinally, ignoring case when the options say so. Null options mean
/// <see cref="TextMatchOptions.Default"/>; null text is the empty string.
/// </summary>
public static class TextMatcher
{
    public static bool Matches(string expected, string? actual, TextMatchOptions? options = null)
    {
        options ??= TextMatchOptions.Default;
        return string.Equals(Normalize(expected, options), Normalize(actual, options), Comparison(options));
    }

    public static bool Contains(string? text, string fragment, TextMatchOptions? options = null)
    {
        options ??= TextMatchOptions.Default;
        return Normalize(text, options).Contains(Normalize(fragment, options), Comparison(options));
    }

    public static bool StartsWith(string? text, string prefix, TextMatchOptions? options = null)
    {
        options ??= TextMatchOptions.Default;
        return Normalize(text, options).StartsWith(Normalize(prefix, options), Comparison(options));
    }

    /// <summary>
    /// Applies the options' rewrites; case is kept, since only the comparison ignores it.
    /// </summary>
    public static string Normalize(string? text, TextMatchOptions? options = null)
    {
        options ??= TextMatchOptions.Default;
        string result = text ?? "";
        if (options.NormalizeQuotes)
        {
            result = result
                .Replace('\u2018', '\'').Replace('\u2019', '\'').Replace('\u201A', '\'').Replace('\u201B', '\'')
                .Replace('\u201C', '"').Replace('\u201D', '"').Replace('\u201E', '"').Replace('\u201F', '"');
        }
        if (options.StripDollar)
            result = result.Replace("$", "");
        if (options.CollapseWhitespace)
        {
            var collapsed = new StringBuilder(result.Length);
            foreach (char c in result)
            {
                if (!char.IsWhiteSpace(c))
                    collapsed.Append(c);
                else if (collapsed.Length == 0 || collapsed[^1] != ' ')
                    collapsed.Append(' ');
            }
            result = collapsed.ToString();
        }
        if (options.Trim)
            result = result.Trim();
        return result;
    }

    /// <summary>
    /// A loose URL comparison: surrounding blanks, the case of scheme and host, one trailing "/"
    /// and the <c>http://</c> Office puts before a typed <c>www.</c> address do not matter.
    /// </summary>
    public static bool UrlMatches(string expected, string? actual)
    {
        if (actual is null)
            return false;
        return string.Equals(CanonicalUrl(expected), CanonicalUrl(actual), StringComparison.Ordinal);
    }

    private static string CanonicalUrl(string url)
    {
        string text = url.Trim();
        if (text.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            text = "http://" + text;
        if (text.EndsWith('/'))
            text = text[..^1];
        int scheme = text.IndexOf("://", StringComparison.Ordinal);
        if (scheme < 0)
            return text;
        int hostEnd = text.IndexOfAny(['/', '?', '#'], scheme + 3);
        if (hostEnd < 0)
            hostEnd = text.Length;
        return text[..hostEnd].ToLowerInvariant() + text[hostEnd..];
    }

    private static StringComparison Comparison(TextMatchOptions options) =>
        options.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
}
