/*
 * Decides whether a required character style covers groups of runs called scopes. A scope is a
 * whole table row, each case-insensitive text match, or each paragraph's non-blank runs. Grading
 * passes as soon as one scope has runs that all resolve to the style. Otherwise it fails and shows
 * the distinct style names of the first failing scope.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "run_style_applied")]
public sealed class RunStyleAppliedCheck : WordCheck<RunStyleAppliedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, RunStyleAppliedParameters parameters)
    {
        WordDocumentView view = context.Document;

        var scopes = new List<(IReadOnlyList<XElement> runs, WordParagraph owner)>();

        if (parameters.Table is {} locator)
        {
            // Row is 1-based: row 3 reads index 2. An out-of-range row gives null and raises the
            // not-found exception.
            XElement row = WordLocate.Table(view, locator).Rows.ElementAtOrDefault(parameters.Row!.Value - 1)
                           ?? throw new WordTargetNotFoundException($"{locator} không có hàng {parameters.Row}.");

            // OfType drops the elements for which ParagraphOf returned null.
            List<WordParagraph> cells = row.Descendants(WordNames.W + "p").Select(view.ParagraphOf).OfType<WordParagraph>().ToList();
            // All cells of the row form one scope, so every visible run across the whole row must
            // carry the style.
            scopes.Add((new List<XElement>(cells.SelectMany(p => p.TextPieces.Where(t => t.Text.Trim().Length > 0).Select(t => t.Run))),
                        cells[0]));
        }
        else
        {
            // A given paragraph locator is widened to include table paragraphs.
            IReadOnlyList<WordParagraph> paragraphs = parameters.Paragraph is null
                ? view.Paragraphs
                : WordLocate.Paragraphs(view, parameters.Paragraph with { IncludeTables = true });

            if (parameters.Text is null)
            {
                // Each paragraph is its own scope, so one fully styled paragraph is enough to
                // pass.
                scopes.AddRange(paragraphs.Select(p => ((IReadOnlyList<XElement>)new List<XElement>(p.TextPieces.Where(t => t.Text.Trim().Length > 0).Select(t => t.Run)), p)));
            }
            else
            {
                IReadOnlyList<TextMatch> hits = new WordTextSearch(paragraphs, ignoreCase: true).FindAll(parameters.Text);
                if (hits.Count == 0) throw new WordTargetNotFoundException($"Không tìm thấy đoạn chữ \"{SectionBreakAtCheck.Short(parameters.Text)}\".");
                scopes.AddRange(hits.Select(m => ((IReadOnlyList<XElement>)m.Runs, m.Paragraphs[0])));
            }
        }

        string? sample = null;
        foreach ((IReadOnlyList<XElement> runs, WordParagraph _) in scopes)
        {
            var styles = runs.Select(r =>
                {
                    // The owner is looked up per run through its nearest w:p ancestor, because a
                    // scope may mix runs from several paragraphs or cells.
                    WordParagraph? p = view.ParagraphOf(r.Ancestors(WordNames.W + "p").First()); 
                    // A run with no owning paragraph or no character style is listed as "(không)".
                    return p is null ? "(không)" : p.CharacterStyle(r)?.Name ?? "(không)";
                }).Distinct().ToList();

            // The Count check is needed because All on an empty scope is true; blank paragraphs
            // would otherwise pass.
            if (runs.Count > 0 && runs.All(r => view.ParagraphOf(r.Ancestors(WordNames.W + "p").First())?.CharacterStyle(r)?.Is(parameters.Style) ?? false))
                return CheckResult.Pass($"Đã áp dụng style {parameters.Style}.", parameters.Style, parameters.Style);

            // ??= keeps only the first failing scope's style names for the report.
            sample ??= string.Join(", ", styles);
        }

        // With no scopes at all, sample stays null and "(không)" is reported.
        return CheckResult.Fail($"Chưa áp dụng style {parameters.Style} cho toàn bộ phần chữ yêu cầu.", parameters.Style, sample ?? "(không)");
    }
}
