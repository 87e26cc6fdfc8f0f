using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

// `Normal, không định dạng` — the paragraph and every one of its runs back on the Normal style
// with no direct formatting. It lists what raw markup is left over.
[Check(ExamApp.Word, "formatting_cleared")]
public sealed class FormattingClearedCheck : WordCheck<FormattingClearedParameters>
{
    // Markup that is not formatting.
    private static readonly HashSet<string> NotFormatting =
        ["lang", "noProof", "webHidden", "sectPr", "rPr", "pStyle"];

    internal override CheckResult Grade(WordCheckContext context, FormattingClearedParameters parameters)
    {
        var view = context.Document;
        var paragraph = WordLocate.Paragraph(view, parameters.Paragraph);

        var leftOver = new List<string>();
        // `Normal, không định dạng` reads the style, not a name matcher.
        var style = paragraph.Style;
        // A missing style counts as default; any other style, compared by reference, is left-over
        // formatting.
        if (style is not null && style != view.Styles.DefaultParagraphStyle)
            leftOver.Add("style " + style.Name);

        // Paragraph mark-up: everything except what NotFormatting lists.
        var paragraphMarkup = paragraph.DirectProperties?.Elements()
            .Select(e => e.Name.LocalName)
            .Where(n => !NotFormatting.Contains(n))
            .ToList() ?? [];
        if (paragraphMarkup.Count > 0)
            leftOver.Add("định dạng đoạn " + string.Join(", ", paragraphMarkup));

        // Character formatting in each run's direct <w:rPr>. An rFonts element carrying only
        // hint/eastAsia attributes is not formatting; any other rFonts still counts.
        var runMarkup = paragraph.TextPieces
            .Select(p => p.Run.Element(WordNames.W + "rPr"))
            .OfType<XElement>()
            .SelectMany(rPr => rPr.Elements())
            .Where(e => !NotFormatting.Contains(e.Name.LocalName)
                && !(e.Name == WordNames.W + "rFonts"
                    && e.Attributes().All(a => a.Name.LocalName is "hint" or "eastAsia" or "eastAsiaTheme")))
            .Select(e => e.Name.LocalName)
            .Distinct()
            .ToList();
        if (runMarkup.Count > 0)
            leftOver.Add("định dạng chữ " + string.Join(", ", runMarkup));

        // The pass requires the style, paragraph markup and run markup lists to all be empty.
        var clean = leftOver.Count == 0;
        return CheckResult.From(clean,
            "Đã xóa hết định dạng của đoạn.",
            "Đoạn vẫn còn định dạng: " + string.Join("; ", leftOver) + ".",
            "Normal, không định dạng",
            clean ? "Normal, không định dạng" : string.Join("; ", leftOver));
    }
}
