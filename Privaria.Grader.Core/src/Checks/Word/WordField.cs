using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>A reconstructed Word field: its begin marker, instruction text and
/// end marker may sit in separate paragraphs. Flattening concatenates such an
/// instruction with no separator, merging it with adjacent paragraphs; linting a
/// paragraph's own <c>RawXml</c> sees only the begin marker. This record holds
/// the whole field and the paragraphs it spans, so the parameter checks run on
/// the whole field instead.</summary>
internal sealed record WordField(string Instruction, XElement Begin, XElement End,
    WordParagraph FirstParagraph, WordParagraph LastParagraph)
{
    /// <summary>The instruction's keyword, upper-cased: "TOC", "PAGE", "HYPERLINK".</summary>
    public string Kind => Instruction.TrimStart().Split(' ', 2)[0].ToUpperInvariant();

    /// <summary>The instruction's first argument (the URL of a "HYPERLINK", the
    /// bookmark of a "REF"), whether or not it is quoted — Word writes
    /// "HYPERLINK \"https://...\""; empty when there is none.</summary>
    public string Argument
    {
        get
        {
            // Example: REF Bookmark1 \h gives Bookmark1. A quoted argument comes back without its
            // quotes, from group 2.
            var match = Regex.Match(Instruction.Trim(), "^\\S+\\s+(\"([^\"]*)\"|(\\S+))");
            return match.Success ? match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value : "";
        }
    }

    /// <summary>The value after a field switch ("\o"), quoted or not —
    /// Word writes \o "Innehållsförteckning"; an empty string when the switch
    /// carries no value (\h), null when it is absent.</summary>
    public string? Switch(string name)
    {
        // The lookahead keeps \o from matching inside a longer switch such as \od. An unquoted
        // value cannot start with a backslash, so in "\h \z" the \h gets an empty value. Matching
        // is case-sensitive, and only the first occurrence counts.
        var match = Regex.Match(Instruction, $"\\\\{Regex.Escape(name)}" +
            "(?:\\s+(\"([^\"]*)\"|([^\\\\\\s]+)))?(?=\\s|$|\\\\)");
        // A quoted empty value ("") still makes group 2 succeed, so it returns empty rather than
        // falling through to group 3.
        return match.Success ? match.Groups[2].Success ? match.Groups[2].Value :
            match.Groups[3].Success ? match.Groups[3].Value : "" : null;
    }

    /// <summary>Content after the field's end marker, in its last paragraph —
    /// a result the same paragraph left behind (flattening yields "…Innehåll26").</summary>
    public string TextAfter => WordFields.TextAfter(LastParagraph, End);
}
