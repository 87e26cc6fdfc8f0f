/*
 * Grades Word exam tasks on tables and text. One check confirms a table's body rows follow the
 * given sort keys and, when a starting document exists, still hold the same rows. Another confirms
 * the first table row is marked as a repeating header. Two more grade replaced or deleted text
 * across all story paragraphs, and they share StoryText's occurrence counting and removal, run on
 * the graded document and, when context.HasStart, on the starting one. Each Grade returns a
 * CheckResult carrying a message plus expected and actual strings; a sort key naming an unknown
 * column throws WordTargetNotFoundException instead.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Checks;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "table_sorted")]
public sealed class TableSortedCheck : WordCheck<TableSortedParameters>
{
    /// <summary>
    /// Text keys compare in invariant culture with case ignored, so "apple" and "Apple" tie and the
    /// next key decides.
    /// </summary>
    private static readonly StringComparer TextOrder = StringComparer.Create(
        CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
    internal override CheckResult Grade(WordCheckContext context, TableSortedParameters parameters)
    {
        // Cells are normalized once here, so the order test and the content comparison below work
        // on the same form.
        var rows = WordLocate.Table(context.Document, parameters.Table).CellTexts
            .Select(r => r.Select(c => TextMatcher.Normalize(c)).ToList()).ToList();
        // With HeaderRow false the header is empty, so a lookup by column name finds nothing and
        // each key must carry a ColumnIndex.
        var header = parameters.HeaderRow
            ? rows.FirstOrDefault() ?? new List<string>()
            : new List<string>();
        var body = rows.Skip(parameters.HeaderRow ? 1 : 0).ToList();
        // ColumnIndex is 1-based, so column 2 becomes index 1; a null ColumnIndex falls back to
        // matching header text with WordLocate.Same, which yields -1 when no header cell matches.
        var columns = parameters.Keys.Select(k => k.ColumnIndex - 1 ?? header.FindIndex(h => WordLocate.Same(k.Column, h))).ToList();
        if (columns.Any(c => c < 0))
        {
            throw new WordTargetNotFoundException(
                $"Bảng không có cột \"{parameters.Keys[columns.IndexOf(-1)].Column}\".");
        }

        string expected = string.Join(", ", parameters.Keys.Select(k =>
            (k.Column ?? k.ColumnIndex.ToString()) + " " + (k.Descending ? "giảm dần" : "tăng dần")));
        // Only adjacent body rows are compared: a pair where the earlier row sorts after the later
        // one fails, and ties pass. A body of zero or one row passes.
        for (int i = 1; i < body.Count; i++)
        {
            if (Compare(body[i - 1], body[i], columns, parameters.Keys, body) > 0)
            {
                return CheckResult.Fail(
                    $"Hàng \"{string.Join(" | ", body[i])}\" đứng sai thứ tự.",
                    expected, "chưa sắp xếp");
            }
        }
        // Both sides become multisets of tab-joined rows sorted ordinally, so reordering rows
        // passes but editing, adding or removing a row fails; the header row is skipped in the
        // starting table too.
        if (context.HasStart)
        {
            var before = WordLocate.Table(context.Start, parameters.Table).CellTexts
                .Skip(parameters.HeaderRow ? 1 : 0)
                .Select(r => string.Join("\t", r.Select(c => TextMatcher.Normalize(c)))).Order(StringComparer.Ordinal);
            var after = body.Select(r => string.Join("\t", r)).Order(StringComparer.Ordinal);
            if (!before.SequenceEqual(after))
            {
                return CheckResult.Fail(
                    "Nội dung các hàng đã bị thay đổi, không chỉ sắp xếp.",
                    expected, "dữ liệu khác bảng gốc");
            }
        }
        return CheckResult.Pass("Bảng đã sắp xếp đúng.", expected, expected);
    }

    /// <summary>
    /// Keys are tried in order and the first nonzero result decides; a 0 means the rows tie on
    /// every key.
    /// </summary>
    private static int Compare(List<string> a, List<string> b, List<int> columns,
        IReadOnlyList<SortKey> keys, List<List<string>> rows)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            int c = columns[i];
            // so so khi CA cot la so thuc.
            bool numeric = rows.All(r => NumberMatcher.TryParse(
                r.ElementAtOrDefault(c)?.Replace(",", ""), out _));
            // A row shorter than the column compares as an empty string.
            string x = a.ElementAtOrDefault(c) ?? "", y = b.ElementAtOrDefault(c) ?? "";
            // Commas are stripped before parsing, so "1,200" sorts as 1200; when the column is not
            // all numeric, "10" sorts before "9" as text.
            int cmp = numeric && NumberMatcher.TryParse(x.Replace(",", ""), out double nx)
                    && NumberMatcher.TryParse(y.Replace(",", ""), out double ny)
                ? nx.CompareTo(ny)
                : TextOrder.Compare(x, y);
            if (cmp != 0)
            {
                // A descending key flips the sign, so a larger value must come first.
                return keys[i].Descending ? -cmp : cmp;
            }
        }
        return 0;
    }
}

[Check(ExamApp.Word, "table_header_row")]
public sealed class TableHeaderRowCheck : WordCheck<TableHeaderRowParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TableHeaderRowParameters parameters)
    {
        // Only the first row is inspected; a table with no rows, or a row without trPr, counts as
        // not marked.
        var row = WordLocate.Table(context.Document, parameters.Table).Rows.FirstOrDefault();
        bool marked = row?.Element(WordNames.W + "trPr") is { } trPr
            && WordNames.OnOff(trPr.Element(WordNames.W + "tblHeader")) == true;
        return CheckResult.From(marked,
            "Hàng đầu đã là hàng tiêu đề của bảng.",
            "Hàng đầu chưa được đặt làm hàng tiêu đề (Repeat as header row).",
            "có", marked ? "có" : "không");
    }
}

internal static class StoryText
{
    public static int Count(IEnumerable<string> paragraphs, string text, bool matchCase, bool wholeWord,
        string? masked = null) =>
        paragraphs.Sum(p => Count(p, text, matchCase, wholeWord, masked));

    /// <summary>
    /// Matches do not overlap, because the search resumes at the end of each hit: "aa" in "aaaa"
    /// counts 2. An empty needle counts 0.
    /// </summary>
    public static int Count(string paragraph, string text, bool matchCase, bool wholeWord, string? masked = null)
    {
        var options = new TextMatchOptions { IgnoreCase = !matchCase, Trim = false };
        string full = TextMatcher.Normalize(paragraph, options);
        // Only the needle is trimmed; the paragraph keeps its edge spaces.
        string needle = TextMatcher.Normalize(text, options with { Trim = true });
        var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        if (masked != null)
        {
            string masking = TextMatcher.Normalize(masked, options with { Trim = true });
            // No mask when the searched text contains the masked one (old "books", new "book"):
            // masking would hide the very occurrences being counted.
            if (masking.Length > 0 && !needle.Contains(masking, comparison))
            {
                full = full.Replace(masking, new string('\u0001', masking.Length), comparison);
            }
        }
        int count = 0;
        int index = full.IndexOf(needle, comparison);
        while (needle.Length > 0 && index >= 0)
        {
            // With wholeWord, the characters just before and just after the hit must both be
            // boundaries or lie outside the string.
            if (!wholeWord || (IsBoundary(full, index - 1) && IsBoundary(full, index + needle.Length)))
            {
                count++;
            }
            // The search skips past the hit even when it was rejected as part of a longer word.
            index = full.IndexOf(needle, index + needle.Length, comparison);
        }
        return count;
    }

    public static string Remove(string paragraph, string text, bool matchCase, bool wholeWord)
    {
        var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        // Unlike Count, this uses Normalize's default options, and the result is normalized again
        // after removal.
        string full = TextMatcher.Normalize(paragraph);
        string needle = TextMatcher.Normalize(text);
        // With wholeWord only the occurrences Count counts are removed, not the text inside other
        // words.
        if (wholeWord)
            return TextMatcher.Normalize(Regex.Replace(full, $@"(?<![\p{{L}}\p{{Nd}}]){Regex.Escape(needle)}(?![\p{{L}}\p{{Nd}}])", "",
                matchCase ? RegexOptions.CultureInvariant : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
        return TextMatcher.Normalize(full.Replace(needle, "", comparison));
    }

    // ranh gioi = ky tu khong phai chu hoac so.
    private static bool IsBoundary(string text, int index)
        => index < 0 || index >= text.Length || !char.IsLetterOrDigit(text[index]);
}

[Check(ExamApp.Word, "text_replaced_all")]
public sealed class TextReplacedAllCheck : WordCheck<TextReplacedAllParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TextReplacedAllParameters parameters)
    {
        var after = context.Document.AllStoryParagraphs().ToList();
        // Passing New as the mask keeps old text that sits inside new text from being counted as
        // still unreplaced; new text is counted without whole-word rules.
        int oldLeft = StoryText.Count(after, parameters.Old, parameters.MatchCase, parameters.WholeWord, parameters.New);
        int newLeft = StoryText.Count(after, parameters.New, parameters.MatchCase, false);
        // Without a starting file the target is ExpectedCount, or 1 when that is unset. With one
        // holding 3 old and 1 new, the target is 4 new and 0 old.
        int expected;
        if (context.HasStart)
        {
            var before = context.Start.AllStoryParagraphs().ToList();
            // The target is the number of old and new occurrences in the starting file, so new
            // text that was already there still has to remain after the replacement. New text
            // inside an old occurrence (new "book" in old "books") is counted once, as old.
            expected = StoryText.Count(before, parameters.Old, parameters.MatchCase, parameters.WholeWord, parameters.New)
                     + StoryText.Count(before, parameters.New, parameters.MatchCase, false, parameters.Old);
        }
        else { expected = parameters.ExpectedCount ?? 1; }
        // The wording says "at least" because extra new text anywhere in the document is allowed.
        string want = $"0 \"{parameters.Old}\", ít nhất {expected} \"{parameters.New}\"";
        string have = $"{oldLeft} \"{parameters.Old}\", {newLeft} \"{parameters.New}\"";
        // Remaining old text fails first, whatever the count of new text.
        if (oldLeft > 0)
            return CheckResult.Fail($"Vẫn còn {oldLeft} chỗ \"{parameters.Old}\" chưa thay.", want, have);
        // «cả tài liệu» — atLeast, khong toEqual.
        return CheckResult.From(newLeft >= expected,
            $"Đã thay hết \"{parameters.Old}\" bằng \"{parameters.New}\".",
            $"Chỉ có {newLeft}/{expected} chỗ \"{parameters.New}\": có thể đã xóa thay vì thay thế.",
            want, have);
    }
}

[Check(ExamApp.Word, "text_absent")]
public sealed class TextAbsentCheck : WordCheck<TextAbsentParameters>
{
    /// <summary>
    /// Besides lowercasing, whitespace before punctuation is dropped, so "Hello world ." and "hello
    /// world." match once the removed text leaves a gap.
    /// </summary>
    private static string Collapse(string text)
        => Regex.Replace(TextMatcher.Normalize(text).ToLowerInvariant(), @"\s+([,.;:!?])", "$1");
    internal override CheckResult Grade(WordCheckContext context, TextAbsentParameters parameters)
    {
        var paragraphs = context.Document.AllStoryParagraphs().ToList();
        // No mask is used here: every occurrence still present fails the check.
        int occurrences = StoryText.Count(paragraphs, parameters.Text, parameters.MatchCase, parameters.WholeWord);
        if (occurrences > 0)
            return CheckResult.Fail($"Vẫn còn {occurrences} chỗ \"{parameters.Text}\".", "0", occurrences.ToString(CultureInfo.InvariantCulture));
        if (parameters.CheckSurroundingText && context.HasStart)
        {
            // Each starting paragraph that held the text, with the text removed, must still appear
            // in the document either exactly or after collapsing; the first one that is not found
            // is reported as surrounding content that was lost. A paragraph that held only the
            // text leaves nothing to keep.
            var remaining = paragraphs.Select(s => TextMatcher.Normalize(s)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Paragraphs are matched against a set compared case-insensitively; a candidate that
            // misses it is then collapsed and compared with every remaining paragraph.
            var cut = context.Start.AllStoryParagraphs()
                .Where(p => StoryText.Count(p, parameters.Text, parameters.MatchCase, parameters.WholeWord) > 0)
                .Select(p => StoryText.Remove(p, parameters.Text, parameters.MatchCase, parameters.WholeWord))
                .FirstOrDefault(p => p.Length > 0 && !remaining.Contains(p) && !remaining.Any(r => Collapse(r) == Collapse(p)));
            if (cut != null)
                return CheckResult.Fail($"Đã xóa cả phần chữ khác quanh \"{parameters.Text}\" (không còn đoạn \"{SectionBreakAtCheck.Short(cut)}\").",
                    "chỉ xóa từ cần xóa", "mất thêm nội dung");
        }
        // Reached when no occurrence remains and either the surrounding-text test is off, no
        // starting file exists, or every cut paragraph was found.
        return CheckResult.Pass($"Đã xóa \"{parameters.Text}\" khỏi tài liệu.", "0", "0");
    }
}
