using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Parameters of the SymbolInserted check: a character (by code) with a set font
/// must figure in the paragraph.
/// </summary>
public sealed record SymbolInsertedParameters : IValidatableParameters
{
    /// <summary>The font of the symbol, e.g. "Segoe UI Symbol", "Wingdings".</summary>
    public required string Font { get; init; }

    /// <summary>Code of the character, decimal ("513") or "U+201D"/"0x25BA" hex — it shows in Word as "Code (HEX) 201d".</summary>
    public required string Code { get; init; }

    public required ParagraphLocator Paragraph { get; init; }

    /// <summary>
    /// Where the symbol should be relative to the anchor text. Anywhere just means
    /// it's somewhere in the paragraph; Before/After also require the Anchor text.
    /// </summary>
    public SymbolPosition Position { get; init; }

    /// <summary>Required when Position is Before or After.</summary>
    public string Anchor { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate()
    {
        // A null parse result marks an unreadable code.
        if (SymbolCodes.Parse(Code) == null)
            yield return $"code '{Code}' is not a decimal number or U+XXXX/0xXXXX";

        // Unset Position is Anywhere (0), so Anchor must then stay null.
        bool relational = Position is SymbolPosition.Before or SymbolPosition.After;
        // Fails either way: Before/After without an anchor, or an anchor with Anywhere. An
        // empty string counts as an anchor.
        if (relational != (Anchor != null))
            yield return "anchor is needed with position before/after and only then";

        // All errors are yielded, and none stops the rest; nothing runs until the result is
        // enumerated.
        foreach (var err in Paragraph.Validate("paragraph"))
            yield return err;
    }
}
