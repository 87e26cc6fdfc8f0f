/*
 * Grades whether a block of tab-separated lines starting with a given first cell has become a
 * top-level table with the required column count. When a start document is available, its tabbed
 * lines are parsed to supply the expected row count and cell texts. The graded document is then
 * checked for a matching table, its shape and its cells. Finally, the tabbed lines must no longer
 * remain as plain paragraphs.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>The paragraph block has been converted into a table of N columns.
/// Optionally the converted rows still match the old tab-separated text.</summary>
[Check(ExamApp.Word, "text_converted_to_table")]
public sealed class TextConvertedToTableCheck : WordCheck<TextConvertedToTableParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TextConvertedToTableParameters parameters)
    {
        var document = context.Document;
        // This is null when there is no start document or it has no matching tabbed line. In that
        // case only the columns and an explicit Rows value are checked.
        var originalRows = context.HasStart
            ? TabbedLines(context.Start, parameters.FirstCell)
            : null;
        var expectation = $"bảng {parameters.Cols} cột bắt đầu bằng \"{parameters.FirstCell}\"";
        // Tables with no rows or an empty first row fail the pattern and are skipped.
        var table = document.Tables.FirstOrDefault(t =>
            !t.IsNested
            && t.CellTexts.FirstOrDefault()?.FirstOrDefault() is { } first
            && WordLocate.Same(parameters.FirstCell, first));
        if (table is null)
            return CheckResult.Fail(
                $"Chưa có bảng bắt đầu bằng \"{parameters.FirstCell}\".",
                expectation, "không có");

        var rows = table.CellTexts;
        var observation = $"bảng {rows.Count}×{WordTables.ColumnCount(table)}";
        if (WordTables.ColumnCount(table) != parameters.Cols)
            return CheckResult.Fail(
                $"Bảng có {WordTables.ColumnCount(table)} cột, cần {parameters.Cols}.",
                expectation, observation);
        // An explicit Rows value takes precedence over the original line count. If both are null,
        // the row count is not checked.
        if ((parameters.Rows ?? originalRows?.Count) is { } rowCount && rows.Count != rowCount)
            return CheckResult.Fail(
                $"Bảng có {rows.Count} hàng, cần {rowCount}.",
                expectation, observation);
        if (originalRows is not null)
        {
            // An explicit Rows below the original line count compares only the rows the table has.
            for (var r = 0; r < Math.Min(originalRows.Count, rows.Count); r++)
            {
                for (var c = 0; c < originalRows[r].Count; c++)
                {
                    // If the table row has fewer cells than the original line, ElementAtOrDefault
                    // yields null for the missing ones, which then must match the original text.
                    if (!WordLocate.Same(originalRows[r][c], rows[r].ElementAtOrDefault(c)))
                        return CheckResult.Fail(
                            $"Ô hàng {r + 1} cột {c + 1} là \"{rows[r].ElementAtOrDefault(c)}\", cần \"{originalRows[r][c]}\".",
                            expectation, observation);
                }
            }
            // Fails when the block still exists as tabbed paragraphs outside any table, so a table
            // added beside the untouched lines does not pass.
            if (document.Paragraphs.FirstOrDefault(p =>
                    p.Cell is null && p.Text.Contains('\t', StringComparison.Ordinal)
                    && WordLocate.StartsWith(p.Text, parameters.FirstCell)) is not null)
                return CheckResult.Fail(
                    "Các dòng phân tách bằng tab vẫn còn trong văn bản.",
                    expectation, observation);
        }
        return CheckResult.Pass("Đã chuyển văn bản thành bảng.", expectation, observation);
    }

    private static List<IReadOnlyList<string>>? TabbedLines(WordDocumentView start, string firstCell)
    {
        var first = start.Paragraphs.FirstOrDefault(p =>
            p.Cell is null && p.Text.Contains('\t', StringComparison.Ordinal) && WordLocate.StartsWith(p.Text, firstCell));
        if (first is null) return null;
        // Takes consecutive tabbed non-table paragraphs from the match onward, stopping at the
        // first one that breaks the run. For example, "Name\tAge" then "An\t 20" gives
        // [["Name","Age"],["An","20"]].
        return start.Paragraphs.Skip(first.Index)
            .TakeWhile(p => p.Cell is null && p.Text.Contains('\t', StringComparison.Ordinal))
            .Select(p => (IReadOnlyList<string>)
                new List<string>(p.Text.Split('\t').Select(t => t.Trim())))
            .ToList();
    }
}
