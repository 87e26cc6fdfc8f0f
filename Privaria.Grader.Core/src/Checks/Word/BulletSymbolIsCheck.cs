/*
 * Checks that every located paragraph is a bullet list item whose bullet symbol and font equal the
 * requested ones. It stops at the first paragraph that fails and reports it with expected and
 * actual values. Expected is shown as font name plus code.
 */
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "bullet_symbol_is")]
public sealed class BulletSymbolIsCheck : WordCheck<BulletSymbolIsParameters>
{
    internal override CheckResult Grade(WordCheckContext context, BulletSymbolIsParameters parameters)
    {
        // Parsed once before the loop, so each paragraph is compared against the same code point.
        var code = SymbolCodes.Parse(parameters.Code!).Value;
        var expected = parameters.Font + " " + parameters.Code;
        foreach (var paragraph in WordLocate.Paragraphs(context.Document, parameters.Paragraphs))
        {
            var level = paragraph.List?.Definition;
            var text = level?.LevelText ?? "";
            var fonts = level?.RunProperties?.Element(WordNames.W + "rFonts");
            var font = WordNames.WAttr(fonts, "ascii") ?? WordNames.WAttr(fonts, "hAnsi");
            // Actual shows the font or a placeholder, then the first code point as four or more
            // hex digits; a level with text "A" and font Arial gives "Arial U+0041".
            var actual = level is null ? "không phải danh sách" : $"{font ?? "(font mặc định)"} U+{(text.Length > 0 ? char.ConvertToUtf32(text, 0) : 0):X4}";

            // Length 1 or 2 admits one character stored as a surrogate pair. The font passes if
            // either ascii or hAnsi equals it, ignoring case.
            var matches = level is { IsBullet: true } && text.Length is 1 or 2 && SymbolCodes.Same(char.ConvertToUtf32(text, 0), code)
                          && new[] { "ascii", "hAnsi" }.Any(attribute => string.Equals(WordNames.WAttr(fonts, attribute), parameters.Font, StringComparison.OrdinalIgnoreCase));
            if (!matches) return CheckResult.Fail($"Bullet của đoạn \"{SectionBreakAtCheck.Short(paragraph.Text)}\" chưa là ký hiệu {expected}.", expected, actual);
        }
        return CheckResult.Pass("Bullet đã đổi thành " + expected + ".", expected, expected);
    }
}
