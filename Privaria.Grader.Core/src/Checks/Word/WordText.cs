/*
 * Extracts visible text from WordprocessingML by walking element trees recursively, skipping
 * deleted, moved-from, field-instruction, drawing, property and fallback content. It builds either
 * a plain string or a list of pieces tied to their runs. WordTextSearch joins those pieces into
 * one normalized string with a parallel record of each character's run and paragraph, so match
 * positions map back to runs and paragraphs.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal static class WordText
{
    private static readonly HashSet<XName> Skipped =
    [
        WordNames.W + "del", WordNames.W + "moveFrom", WordNames.W + "instrText", WordNames.W + "delInstrText",
        WordNames.W + "drawing", WordNames.W + "pict", WordNames.W + "object",
        WordNames.W + "rPr", WordNames.W + "pPr", WordNames.W + "sdtPr", WordNames.W + "tblPr", WordNames.W + "trPr", WordNames.W + "tcPr",
        WordNames.Mc + "Fallback"
    ];

    public static string Of(XElement element)
    {
        var text = new StringBuilder();
        Append(element, text, null);
        return text.ToString();
    }

    public static IReadOnlyList<TextPiece> Pieces(XElement paragraph)
    {
        var pieces = new List<TextPiece>();
        Append(paragraph, null, pieces);
        return pieces;
    }

    /// <summary>
    /// The char attribute is parsed as hex, so "F0A7" becomes code point 0xF0A7. An absent or
    /// non-hex value gives an empty string.
    /// </summary>
    public static string Symbol(XElement sym)
    {
        var value = WordNames.WAttr(sym, "char");
        return int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code)
            ? char.ConvertFromUtf32(code)
            : "";
    }

    private static void Append(XElement element, StringBuilder? builder, List<TextPiece>? pieces)
    {
        foreach (var child in element.Elements())
        {
            if (Skipped.Contains(child.Name)) continue;
            var text = TextOf(child);
            if (text is not null)
            {
                builder?.Append(text);
                if (pieces is not null && child.Parent is { } run && run.Name == WordNames.W + "r")
                    pieces.Add(new TextPiece(text, run));
                continue;
            }
            var start = builder?.Length ?? 0;
            Append(child, builder, pieces);
            // Only a paragraph followed by a sibling paragraph gets a newline, so the last
            // paragraph of a body or cell adds no trailing newline.
            if (child.Name == WordNames.W + "p" && builder is not null && child.ElementsAfterSelf(WordNames.W + "p").Any() && builder.Length >= start)
                builder.Append('\n');
        }
    }

    /// <summary>
    /// A null result makes Append descend into the element. A tab counts only directly inside a
    /// run. A soft hyphen returns an empty string, which still stops descent.
    /// </summary>
    private static string? TextOf(XElement element)
    {
        if (element.Name.Namespace != WordNames.W) return null;
        return element.Name.LocalName switch
        {
            "t" => element.Value,
            "tab" or "ptab" => element.Parent?.Name == WordNames.W + "r" ? "\t" : null,
            "br" or "cr" => "\n",
            "noBreakHyphen" => "-",
            "softHyphen" => "",
            "sym" => Symbol(element),
            _ => null
        };
    }
}

internal sealed class WordTextSearch
{
    private readonly string normalized;
    private readonly bool ignoreCase;
    /// <summary>
    /// Holds one entry per character of normalized, in the same order; FindAll relies on this to
    /// map a match offset back to its sources.
    /// </summary>
    private readonly List<(XElement? Run, WordParagraph Paragraph)> sources = [];

    public WordTextSearch(IEnumerable<WordParagraph> paragraphs, bool ignoreCase = true)
    {
        this.ignoreCase = ignoreCase;
        var text = new StringBuilder();
        foreach (var paragraph in paragraphs)
        {
            // Each piece is composed like the needle in Normalize, so a letter typed with a
            // separate combining accent is found by the precomposed word.
            foreach (var piece in paragraph.TextPieces)
                foreach (var c in piece.Text.Normalize(NormalizationForm.FormC)) Append(text, c, piece.Run, paragraph);
            // The newline becomes a single space with a null run, so a phrase can match across a
            // paragraph break and report both paragraphs.
            Append(text, '\n', null, paragraph);
        }
        normalized = text.ToString();
    }

    public IReadOnlyList<TextMatch> FindAll(string text)
    {
        var needle = Normalize(text);
        var results = new List<TextMatch>();
        if (needle.Length == 0) return results;
        var comparison = StringComparison.Ordinal;
        // Searching resumes after each match's end, so overlaps are not reported: "aa" is found
        // once in "aaa".
        for (var at = normalized.IndexOf(needle, comparison); at >= 0; at = normalized.IndexOf(needle, at + needle.Length, comparison))
        {
            var selected = sources.Skip(at).Take(needle.Length).ToList();
            // Runs are taken only where the needle has no space, which leaves out runs that supply
            // just separating whitespace. Paragraphs include every one the match touches.
            results.Add(new(selected.Where((source, offset) => source.Run is not null && needle[offset] != ' ')
                .Select(source => source.Run!).Distinct().ToList(),
                selected.Select(source => source.Paragraph).Distinct().ToList()));
        }
        return results;
    }

    /// <summary>
    /// The needle gets the same folding as the haystack. Leading whitespace is never emitted, so
    /// Trim only drops a trailing space: " Don’t  stop " becomes "don't stop".
    /// </summary>
    public string Normalize(string text)
    {
        var builder = new StringBuilder();
        var normalized = text.Normalize(NormalizationForm.FormC);
        foreach (var c in normalized) AppendNormalized(builder, c);
        return builder.ToString().Trim();
    }

    private void Append(StringBuilder builder, char c, XElement? run, WordParagraph paragraph)
    {
        var start = builder.Length;
        AppendNormalized(builder, c);
        for (var i = start; i < builder.Length; i++) sources.Add((run, paragraph));
    }

    /// <summary>
    /// Collapses whitespace runs into one space, maps curly quotes and primes to ASCII, and turns
    /// an ellipsis into three dots. The three dots give one source character three positions in
    /// sources.
    /// </summary>
    private void AppendNormalized(StringBuilder builder, char c)
    {
        if (char.IsWhiteSpace(c))
        {
            if (builder.Length > 0 && builder[^1] != ' ') builder.Append(' ');
            return;
        }
        switch (c)
        {
            case '‘' or '’' or '‚' or '‛' or '′': builder.Append('\''); break;
            case '“' or '”' or '„' or '‟' or '″': builder.Append('"'); break;
            case '…': builder.Append("..."); break;
            default: builder.Append(ignoreCase ? char.ToLowerInvariant(c) : c); break;
        }
    }
}
