/*
 * Grades three Word tasks by inspecting the WordprocessingML of the graded document: whether a
 * given symbol sits at a required place in a paragraph, whether a named bookmark starts a given
 * paragraph, and whether a hyperlink to a given URL exists. Each Grade method reads
 * context.Document, walks paragraphs or elements, and returns a Pass at the first acceptable
 * match. Otherwise it returns a Fail that reports what was actually found. SymbolCodes supplies
 * the code parsing and comparison that the symbol check relies on.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Turns the code written in the parameters into a scalar and compares it with characters read from
/// the document.
/// </summary>
internal static class SymbolCodes
{
    /// <summary>Accepts U+2211, 0x2211 and decimal character codes.</summary>
    public static int? Parse(string code)
    {
        // Trimming lets padded codes such as " U+2211 " parse.
        code = code.Trim();
        // The two-character prefix is cut off and the rest is read as hex, so "U+2211" and
        // "0x2211" both give 8721.
        if (code.StartsWith("U+", StringComparison.OrdinalIgnoreCase) || code.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return int.TryParse(code[2..], System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out var hex) ? hex : null;
        }
        // NumberStyles.None accepts digits only, so "8721" gives 8721, while a sign, spaces or
        // separators make the result null.
        return int.TryParse(code, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : null;
    }

    /// <summary>F0xx is the Symbol-font rendering of the same codepoint in Word OOXML.</summary>
    public static bool Same(int character, int code) =>
        character == code || (code < 0x100 && character == 0xF000 + code);
}

[Check(ExamApp.Word, "symbol_inserted")]
public sealed class SymbolInsertedCheck : WordCheck<SymbolInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, SymbolInsertedParameters parameters)
    {
        var document = context.Document;
        var code = SymbolCodes.Parse(parameters.Code)!.Value;
        var display = $"{parameters.Font} {parameters.Code}";
        // Every paragraph matched by the locator is searched, and the first symbol in an
        // acceptable position passes.
        foreach (var paragraph in WordLocate.Paragraphs(document, parameters.Paragraph))
        {
            var pieces = WordText.Pieces(paragraph.Element);
            for (var i = 0; i < pieces.Count; i++)
            {
                if (!IsSymbol(paragraph, pieces[i], parameters.Font, code))
                    continue;
                // Text on each side of the candidate piece is joined and normalized, so Start and
                // End ignore whatever the normalizer removes.
                var before = TextMatcher.Normalize(string.Concat(pieces.Take(i).Select(p => p.Text)));
                var after = TextMatcher.Normalize(string.Concat(pieces.Skip(i + 1).Select(p => p.Text)));
                // For After, the text before the symbol must end with the normalized anchor,
                // ignoring case. For Before, the comparison is delegated to WordLocate.StartsWith,
                // and any other position accepts the symbol wherever it is.
                var ok = parameters.Position switch
                {
                    SymbolPosition.Start => before.Length == 0,
                    SymbolPosition.End => after.Length == 0,
                    SymbolPosition.Before => WordLocate.StartsWith(after, parameters.Anchor),
                    SymbolPosition.After => before.EndsWith(
                        TextMatcher.Normalize(parameters.Anchor), StringComparison.OrdinalIgnoreCase),
                    _ => true
                };
                if (ok)
                    return CheckResult.Pass($"Đã chèn ký hiệu {display} đúng chỗ.", display, display);
            }
        }
        return CheckResult.Fail($"Chưa có ký hiệu {display} ở vị trí yêu cầu ({parameters.Paragraph}).", display, "không có");
    }

    /// <summary>
    /// A piece counts as the symbol in one of two ways: it comes from a w:sym element whose font
    /// and hex char match, or it is plain text of one code point whose run declares the font.
    /// </summary>
    private static bool IsSymbol(WordParagraph paragraph, TextPiece piece, string font, int code)
    {
        var symbol = piece.Run.Element(WordNames.W + "sym");
        // The text check makes sure this piece is the text produced for that w:sym and not other
        // text in the same run.
        if (symbol is not null && piece.Text == WordText.Symbol(symbol))
        {
            // The w:char attribute is hex, and Same also accepts the 0xF0xx form, so a code of
            // 0x41 matches a char of F041.
            return string.Equals(WordNames.WAttr(symbol, "font"), font, StringComparison.OrdinalIgnoreCase) &&
                   int.TryParse(WordNames.WAttr(symbol, "char"), System.Globalization.NumberStyles.HexNumber,
                       System.Globalization.CultureInfo.InvariantCulture, out var scalar) &&
                   SymbolCodes.Same(scalar, code);
        }
        // A length of two counts only as a surrogate pair, a single symbol; longer pieces are
        // never a symbol.
        if (piece.Text.Length is < 1 or > 2 || (piece.Text.Length == 2 && !char.IsSurrogatePair(piece.Text, 0))
            || SymbolCodes.Same(char.ConvertToUtf32(piece.Text, 0), code) is false)
            return false;
        // The font passes if any one of the four rFonts slots names it, ignoring case.
        var fonts = paragraph.RunProperties(piece.Run).Element(WordNames.W + "rFonts");
        return new[] { "ascii", "hAnsi", "cs", "eastAsia" }.Any(a =>
            string.Equals(WordNames.WAttr(fonts, a), font, StringComparison.OrdinalIgnoreCase));
    }
}

[Check(ExamApp.Word, "bookmark_at")]
public sealed class BookmarkAtCheck : WordCheck<BookmarkAtParameters>
{
    internal override CheckResult Grade(WordCheckContext context, BookmarkAtParameters parameters)
    {
        var document = context.Document;
        // Names are compared without regard to case, and all bookmarks anywhere in the body with
        // that name are candidates.
        var bookmarks = document.Body.Descendants(WordNames.W + "bookmarkStart")
            .Where(b => string.Equals(WordNames.WAttr(b, "name"), parameters.Name, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (bookmarks.Count == 0)
            return CheckResult.Fail($"Chưa có bookmark \"{parameters.Name}\".", parameters.Name, "không có");

        var paragraph = WordLocate.Paragraph(document, parameters.Paragraph);
        foreach (var bookmark in bookmarks)
        {
            if (bookmark.Ancestors(WordNames.W + "p").FirstOrDefault() == paragraph.Element)
            {
                // Descendants gives document order, so TakeWhile keeps only the w:t text before
                // the bookmark. Deleted text, mc:Fallback copies and text-box content are
                // excluded, so they do not count as text before it.
                var preceding = paragraph.Element.Descendants()
                    .TakeWhile(e => e != bookmark)
                    .Where(e => e.Name == WordNames.W + "t" &&
                                !e.Ancestors().Any(a => a.Name == WordNames.W + "del" ||
                                    a.Name == WordNames.Mc + "Fallback" || a.Name == WordNames.W + "txbxContent"))
                    .Select(e => e.Value);
                // Text that is only whitespace still counts as the start of the paragraph.
                if (string.Concat(preceding).Trim().Length == 0)
                    return CheckResult.Pass($"Bookmark \"{parameters.Name}\" ở đầu đoạn.", parameters.Name, parameters.Name);
                continue;
            }
            // A bookmark placed as a sibling before the paragraph also passes when only other
            // bookmark starts or ends lie between them.
            if (bookmark.Parent == paragraph.Element.Parent &&
                bookmark.ElementsAfterSelf().TakeWhile(e => e != paragraph.Element).All(e => e.Name == WordNames.W + "bookmarkStart" || e.Name == WordNames.W + "bookmarkEnd"))
            {
                return CheckResult.Pass($"Bookmark \"{parameters.Name}\" ở đầu đoạn.", parameters.Name, parameters.Name);
            }
        }
        // The failure message describes where the first bookmark with that name sits, or reports
        // it as elsewhere when it has no containing paragraph.
        var found = document.ContainingParagraph(bookmarks[0]);
        var where = found is null ? "chỗ khác" : $"đoạn \"{SectionBreakAtCheck.Short(found.Text)}\"";
        return CheckResult.Fail($"Bookmark \"{parameters.Name}\" không nằm ở đầu đoạn yêu cầu mà ở {where}.",
            $"đầu đoạn \"{SectionBreakAtCheck.Short(paragraph.Text)}\"", where);
    }
}

[Check(ExamApp.Word, "hyperlink_inserted")]
public sealed class HyperlinkInsertedCheck : WordCheck<HyperlinkInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, HyperlinkInsertedParameters parameters)
    {
        var document = context.Document;
        // With no paragraph given, the whole document is searched.
        var paragraphs = parameters.Paragraph is null ? document.Paragraphs : WordLocate.Paragraphs(document, parameters.Paragraph);
        var found = new List<string>();
        foreach (var paragraph in paragraphs)
        {
            foreach (var hyperlink in paragraph.Element.Descendants(WordNames.W + "hyperlink"))
            {
                // Hyperlinks whose r:id does not resolve to a relationship target are skipped and
                // are not reported.
                var target = document.Relationship(hyperlink.Attribute(WordNames.R + "id")?.Value)?.Target;
                if (target is null)
                    continue;
                found.Add(target);
                // The position test uses the trimmed text of the elements that follow the
                // hyperlink inside its parent.
                var after = string.Concat(hyperlink.ElementsAfterSelf().Select(WordText.Of)).Trim();
                if (!TextMatcher.UrlMatches(parameters.Url, target))
                    continue;
                // A position other than Anywhere requires the link to be the last text of its
                // parent.
                if (parameters.Position == LinkPosition.Anywhere || after.Length == 0)
                    return CheckResult.Pass("Đã chèn liên kết đúng.", parameters.Url, target);
            }
        }
        // Classic Hyperlink fields are an equally valid, older representation.
        foreach (var field in WordFields.All(document).Where(f => f.Kind == "HYPERLINK" && paragraphs.Contains(f.FirstParagraph)))
        {
            // Every field argument is recorded before the URL test, so the failure report lists
            // all link targets seen in the searched paragraphs.
            found.Add(field.Argument);
            if (!TextMatcher.UrlMatches(parameters.Url, field.Argument))
                continue;
            if (parameters.Position == LinkPosition.Anywhere || field.TextAfter.Length == 0)
                return CheckResult.Pass("Đã chèn liên kết đúng.", parameters.Url, field.Argument);
        }
        // The message tells "no link at all" apart from "wrong address or position", and the
        // actual value joins every target found, separated by ", ".
        return CheckResult.Fail(found.Count == 0 ? "Chưa có liên kết ở vị trí yêu cầu." : "Liên kết chưa đúng địa chỉ hoặc vị trí.",
            parameters.Url, found.Count == 0 ? "không có" : string.Join(", ", found));
    }
}
