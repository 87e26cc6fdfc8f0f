/*
 * Resolves locators from a rubric to concrete paragraphs, tables and drawings in a
 * WordDocumentView, and throws WordTargetNotFoundException when nothing fits. All text comparison
 * goes through Same, StartsWith and Contains, which strip Private-Use glyphs and ignore case;
 * prefix and substring patterns also lose a trailing ellipsis. SectionParagraphs is the shared
 * scoping step: Paragraphs, Table and Drawing each narrow their candidates to a section by
 * paragraph index before applying their own filters. Positions in every locator are 1-based, and
 * negative positions count from the end.
 */
namespace Privaria.Grader.Core.Checks.Word;

using Privaria.Grader.Core.Matching;

// Translates a locator into the paragraphs and tables it names.
//
// Matching is whitespace-normalising, case-insensitive by default and
// tolerant of a trailing ellipsis — a locator copied from the rubric
// should not fail because the paper adds a double space.
internal static class WordLocate
{
    /// <summary>
    /// Only IgnoreCase is set; any other matching behaviour is whatever TextMatchOptions defaults
    /// to.
    /// </summary>
    private static readonly TextMatchOptions Loose = new()
    {
        IgnoreCase = true
    };

    /// <summary>
    /// Both sides pass through Plain, so a checkbox glyph in either the rubric or the paper does
    /// not break an exact match.
    /// </summary>
    public static bool Same(string expected, string? actual) =>
        TextMatcher.Matches(Plain(expected), Plain(actual), Loose);

    /// <summary>
    /// Only the prefix loses a trailing ellipsis, so "Chapter 2…" in a rubric matches a paragraph
    /// reading "Chapter 2 Methods".
    /// </summary>
    public static bool StartsWith(string? text, string prefix) =>
        TextMatcher.StartsWith(Plain(text), Plain(TrimEllipsis(prefix)), Loose);

    public static bool Contains(string? text, string fragment) =>
        TextMatcher.Contains(Plain(text), Plain(TrimEllipsis(fragment)), Loose);

    // List symbols can appear in the text as Private-Use glyphs
    // (Wingdings/Symbol bullets and checkboxes). Drop that range before
    // comparing — they are rendering, not prose.
    private static string? Plain(string? text) =>
        text is not null && text.Any(c => c is >= '\uE000' and <= '\uF8FF')
            ? new string(text.Where(c => c is < '\uE000' or > '\uF8FF').ToArray())
            : text;

    /// <summary>
    /// Despite the non-nullable type, this returns null when neither pass finds a paragraph;
    /// SectionParagraphs and Paragraphs turn that null into WordTargetNotFoundException.
    /// </summary>
    public static WordParagraph FindHeading(
        WordDocumentView view,
        string heading)
    {
        // A table cell can hold a paragraph of exactly the wanted text ("UPDATED",
        // the reason in a break-note row); the document element is the one the marker
        // writes and the rubric names, so it wins the tie.
        var match = view.Paragraphs
            .Where(p => p.Cell is null && Same(heading, p.Text))
            .ToList();

        // Markers such as "(END)" are appended to the heading text, so an
        // exactly-named heading may not exist. Fall back to the first
        // prefix match when no exact one exists.
        if (match.Count == 0)
        {
            // Empty paragraphs are excluded from this prefix pass but not from the exact pass
            // above.
            match = view.Paragraphs
                .Where(p => p.Cell is null && !p.IsEmpty && StartsWith(p.Text, heading))
                .ToList();
        }

        return match.FirstOrDefault(p => p.Cell is null)
             ?? match.FirstOrDefault();
    }

    public static IReadOnlyList<WordParagraph> SectionParagraphs(
        WordDocumentView view,
        string heading,
        string? until = null)
    {
        var start = FindHeading(view, heading)
            ?? throw new WordTargetNotFoundException(
                $"Không tìm thấy tiêu đề \"{heading}\" trong tài liệu.");

        // This is null when the heading carries no outline level; in that case any later paragraph
        // that has an outline level ends the section.
        var level = start.OutlineLevel;

        // Cell paragraphs are part of the flow and count as content.
        var end = view.Paragraphs.Count;

        // The loop scans by list position, so this loop and the Skip below rely on each
        // paragraph's Index being its position in view.Paragraphs.
        for (var i = start.Index + 1; i < view.Paragraphs.Count; i++)
        {
            var p = view.Paragraphs[i];

            if (p.Cell is not null)
            {
                continue;
            }

            // With until, the section ends at the first non-cell paragraph that equals it or, if
            // that paragraph is non-empty, starts with it. Without until, it ends at the next
            // outline level numerically at or below the heading's: a level-1 heading stops at the
            // next level 0 or 1 but runs through level 2.
            var closes = until is not null
                ? Same(until, p.Text) || (!p.IsEmpty && StartsWith(p.Text, until))
                : p.OutlineLevel is { } l && (level is null || l <= level);

            if (closes)
            {
                end = i;
                break;
            }
        }

        // The heading and the closing paragraph are both excluded. A heading at index 3 and a
        // close at 9 give Skip(4).Take(5), which is indices 4 to 8; with no close, end stays at
        // Count and the section runs to the end of the document.
        return [.. view.Paragraphs.Skip(start.Index + 1).Take(end - start.Index - 1)];
    }

    public static IReadOnlyList<WordParagraph> Paragraphs(
        WordDocumentView view,
        ParagraphLocator locator,
        Func<WordParagraph, int>? pageOf = null)
    {
        var scope = locator.Section is not null
            ? (IEnumerable<WordParagraph>)SectionParagraphs(
                view, locator.Section, locator.Until)
            : view.Paragraphs;

        if (locator.Heading is not null)
        {
            // A heading locator replaces any section scope with just the heading paragraph, and
            // the filter below keeps that paragraph even when it is empty.
            scope = [FindHeading(view, locator.Heading)
                     ?? throw new WordTargetNotFoundException(
                         $"Không tìm thấy tiêu đề \"{locator.Heading}\" trong tài liệu.")];
        }

        // candidates is the pool that Count and Through expand over; paragraphs is the subset of
        // it that passes the text filters.
        var candidates = scope
            .Where(p => (locator.IncludeTables || p.Cell is null)
                     && (locator.IncludeEmpty || locator.Heading is not null || !p.IsEmpty))
            .ToList();

        List<WordParagraph> paragraphs = [.. candidates.Where(p =>
            (locator.Text is null || Same(locator.Text, p.Text)) &&
            (locator.StartsWith is null || StartsWith(p.Text, locator.StartsWith)) &&
            (locator.Contains is null || Contains(p.Text, locator.Contains)))];

        if (locator.Page is { } page)
        {
            if (pageOf is null)
            {
                // Only toc_inserted asks for the live snapshot that page numbers come from.
                throw new CheckParameterException(
                    "page is read only by toc_inserted (it needs the live snapshot)");
            }

            // Page -1 resolves to the highest page any paragraph is on; an empty document yields
            // page 1.
            var last = view.Paragraphs.Select(pageOf).DefaultIfEmpty(1).Max();
            var target = page == -1 ? last : page;

            paragraphs = [.. paragraphs.Where(p => pageOf(p) == target)];
        }

        if (locator.Index is { } position)
        {
            // Positive positions count 1-based from the front and negative ones from the back:
            // with 5 matches, 2 selects item 1 and -2 selects item 3. A position of 0 maps to
            // Count and so selects nothing.
            var zero = position > 0 ? position - 1 : paragraphs.Count + position;

            paragraphs = zero >= 0 && zero < paragraphs.Count
                ? [paragraphs[zero]]
                : [];
        }

        // This check comes after the page and index filters, so a filter that leaves nothing
        // throws here rather than in the expansions below.
        if (paragraphs.Count == 0)
        {
            throw new WordTargetNotFoundException(
                $"Không tìm thấy {Describe(locator)}.");
        }

        // Count takes precedence over Through. The block starts at the first match but runs over
        // candidates, so it can include paragraphs that failed the text filters.
        if (locator.Count is { } count)
        {
            var firstIndex = candidates.IndexOf(paragraphs[0]);

            var block = candidates
                .Skip(firstIndex)
                .Take(count)
                .ToList();

            if (block.Count != count)
            {
                throw new WordTargetNotFoundException(
                    $"Sau {Describe(locator)} chỉ có {block.Count}/{count} đoạn.");
            }

            return block;
        }

        if (locator.Through is { } through)
        {
            var firstIndex = candidates.IndexOf(paragraphs[0]);

            // The search starts at the first match itself, so if that paragraph also starts with
            // through, the result is that one paragraph. For example, firstIndex 2 and end 5
            // return candidates 2 to 5.
            var end = candidates.FindIndex(
                firstIndex,
                p => StartsWith(p.Text, through));

            if (end < 0)
            {
                throw new WordTargetNotFoundException(
                    $"Không tìm thấy đoạn \"{through}\" sau {Describe(locator)}.");
            }

            return candidates.GetRange(firstIndex, end - firstIndex + 1);
        }

        return paragraphs;
    }

    /// <summary>
    /// Paragraphs throws rather than returning an empty list, so element 0 always exists here.
    /// </summary>
    public static WordParagraph Paragraph(
        WordDocumentView view,
        ParagraphLocator locator,
        Func<WordParagraph, int>? pageOf = null) => Paragraphs(view, locator, pageOf)[0];

    public static WordTable Table(WordDocumentView view, TableLocator? locator)
    {
        // A null locator selects the first top-level table in the document.
        locator ??= new TableLocator();

        // Top-level tables only: a "table" in a task is one the paper
        // built for the reader.
        IEnumerable<WordTable> candidates = view.Tables.Where(t => !t.IsNested);

        if (locator.Section is not null)
        {
            // A table belongs to the section when its first paragraph does; a table with no first
            // paragraph is dropped.
            var scope = SectionParagraphs(view, locator.Section, locator.Until)
                .Select(p => p.Index)
                .ToHashSet();

            candidates = candidates.Where(t =>
                t.FirstParagraph is { } first && scope.Contains(first.Index));
        }

        if (locator.FirstCell is not null)
        {
            // Only the first cell of the first row is compared, and only by prefix.
            candidates = candidates.Where(t =>
                t.CellTexts.FirstOrDefault()?.FirstOrDefault() is { } cell &&
                StartsWith(cell, locator.FirstCell));
        }

        var matched = candidates.ToList();
        var index = locator.Index ?? 1;
        // This uses the same 1-based, negative-from-end rule as paragraph indices and defaults to
        // the first match.
        var zero = index > 0 ? index - 1 : matched.Count + index;

        if (zero < 0 || zero >= matched.Count)
        {
            throw new WordTargetNotFoundException(
                $"Không tìm thấy {locator}.");
        }

        return matched[zero];
    }

    public static WordDrawing Drawing(WordDocumentView view, DrawingLocator locator)
    {
        IEnumerable<WordDrawing> candidates = view.Drawings
            .Where(d => Matches(d.Kind, locator.Kind));

        if (locator.Section is not null)
        {
            var scope = SectionParagraphs(view, locator.Section, locator.Until)
                .Select(p => p.Index)
                .ToHashSet();

            // A drawing is placed in a section by the paragraph that holds it.
            candidates = candidates.Where(d => scope.Contains(d.Paragraph.Index));
        }

        if (locator.AltText is not null)
        {
            // Alt text and name are compared whole, not by prefix.
            candidates = candidates.Where(d => Same(locator.AltText, d.Description));
        }

        if (locator.Name is not null)
        {
            candidates = candidates.Where(d => Same(locator.Name, d.Name));
        }

        var matched = candidates.ToList();
        var index = locator.Index ?? 1;
        var zero = index > 0 ? index - 1 : matched.Count + index;

        if (zero < 0 || zero >= matched.Count)
        {
            throw new WordTargetNotFoundException($"Không tìm thấy {locator}.");
        }

        return matched[zero];
    }

    /// <summary>
    /// The Shape target also accepts groups, and a target value not listed here matches nothing.
    /// </summary>
    private static bool Matches(DrawingKind kind, DrawingTarget target) => target switch
    {
        DrawingTarget.Any => true,
        DrawingTarget.Picture => kind == DrawingKind.Picture,
        DrawingTarget.Shape => kind is DrawingKind.Shape or DrawingKind.Group,
        DrawingTarget.Textbox => kind == DrawingKind.Textbox,
        DrawingTarget.SmartArt => kind == DrawingKind.SmartArt,
        DrawingTarget.Chart => kind == DrawingKind.Chart,
        DrawingTarget.Model3D => kind == DrawingKind.Model3D,
        _ => false
    };

    /// <summary>
    /// Falls back to a fixed phrase when the locator describes itself as an empty string.
    /// </summary>
    private static string Describe(ParagraphLocator locator) =>
        locator.ToString() is { Length: > 0 } text
            ? text
            : "đoạn cần chấm";

    /// <summary>
    /// Strips trailing whitespace, then any run of '…' or '.', then whitespace again, so "Results
    /// ..." becomes "Results". A genuine final full stop is removed as well.
    /// </summary>
    private static string? TrimEllipsis(string? text) =>
        text is null
            ? null
            : text.TrimEnd().TrimEnd('…', '.').TrimEnd();
}
