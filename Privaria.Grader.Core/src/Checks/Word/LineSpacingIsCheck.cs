/*
 * Checks that each selected paragraph has the required line spacing rule and value. Grade picks
 * the paragraphs, reads each one's effective spacing through Effective, and turns both sides into
 * text with Describe for the result. It fails on the first paragraph that does not match.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

// Word's three spacing rules, and the difference that hides task failures: `auto` means lines
// in 240ths, `exact`/`atLeast` mean twentieths of a POINT. `Line Spacing: Single` is
// `auto` × 240 — NOT `exact` × 12pt.
[Check(ExamApp.Word, "line_spacing_is")]
public sealed class LineSpacingIsCheck : WordCheck<LineSpacingIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, LineSpacingIsParameters parameters)
    {
        // By default TOC entries are excluded; `include_table_of_contents` brings them back in.
        var view = context.Document;
        // There are three ways to choose the paragraphs. An explicit list wins. Otherwise `Last`
        // takes the final n non-empty paragraphs outside table cells, with TOC entries left in.
        // Otherwise every non-empty paragraph is used, with TOC entries removed unless asked for.
        // An empty selection skips the loop and passes.
        var targets = parameters.Paragraphs is not null
            ? WordLocate.Paragraphs(view, parameters.Paragraphs)
            : parameters.Last is { } last
            ? view.Paragraphs.Where(p => p.Cell is null && !p.IsEmpty).TakeLast(last).ToList()
            : [.. view.Paragraphs.Where(p => !p.IsEmpty)
                .Except(parameters.IncludeTableOfContents ? [] : TocEntries(view))];

        var required = Describe(parameters.Rule, parameters.Value);
        foreach (var paragraph in targets)
        {
            var (rule, value) = Effective(paragraph);
            // The rule must match exactly. The value tolerance depends on the unit: 0.01 line for
            // Multiple, 0.1pt for Exactly and AtLeast.
            var tolerance = rule == LineSpacingRule.Multiple ? 0.01 : 0.1;
            if (rule != parameters.Rule || !NumberMatcher.Matches(parameters.Value, value, tolerance))
                return CheckResult.Fail(
                    $"Giãn dòng của đoạn \"{SectionBreakAtCheck.Short(paragraph.Text)}\" là {Describe(rule, value)}.",
                    required, Describe(rule, value));
        }
        return CheckResult.Pass("Giãn dòng đúng " + required + ".", required, required);
    }

    /// <summary>
    /// Takes the paragraphs of each TOC field by position, from first to last inclusive. For
    /// example, indices 3 and 7 give Skip(3).Take(5).
    /// </summary>
    static IEnumerable<WordParagraph> TocEntries(WordDocumentView view)
        => WordTocs.Fields(view).SelectMany(toc => view.Paragraphs
            .Skip(toc.FirstParagraph.Index)
            .Take(toc.LastParagraph.Index - toc.FirstParagraph.Index + 1));

    internal static (LineSpacingRule Rule, double Value) Effective(WordParagraph paragraph)
    {
        var raw = paragraph.Properties.Attribute(WordNames.W + "spacing", WordNames.W + "line");
        var rule = paragraph.Properties.Attribute(WordNames.W + "spacing", WordNames.W + "lineRule") ?? "auto";
        if (!NumberMatcher.TryParse(raw, out var line))
            return (LineSpacingRule.Multiple, 1); // Word's default: single
        return rule switch
        {
            "exact" => (LineSpacingRule.Exactly, line / 20),
            "atLeast" => (LineSpacingRule.AtLeast, line / 20),
            _ => (LineSpacingRule.Multiple, Units.LineSpacingToLines(line)),
        };
    }

    /// <summary>
    /// Rounds to 2 decimals for lines and 1 decimal for points. The last branch covers AtLeast.
    /// </summary>
    static string Describe(LineSpacingRule rule, double value) => rule switch
    {
        LineSpacingRule.Multiple => NumberMatcher.Format(Math.Round(value, 2)) + " lines",
        LineSpacingRule.Exactly => "exactly " + NumberMatcher.Format(Math.Round(value, 1)) + "pt",
        _ => "at least " + NumberMatcher.Format(Math.Round(value, 1)) + "pt",
    };
}
