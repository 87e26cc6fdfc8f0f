/*
 * Requires each located paragraph to be a bullet list item. With AlignAtMargin it also requires
 * the bullet to sit at the left margin and the hanging indent to match the requested value. The
 * first paragraph that fails ends the check with a message saying which rule it broke.
 */
using System;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "paragraphs_bulleted")]
public sealed class ParagraphsBulletedCheck : WordCheck<ParagraphsBulletedParameters>
{
    /// <summary>
    /// Applies to indent values from WordLists.Indent and to values converted by WordLengths.Twips.
    /// </summary>
    private const double Tolerance = 29;
    internal override CheckResult Grade(WordCheckContext context, ParagraphsBulletedParameters parameters)
    {
        var expected = parameters.AlignAtMargin ? "bullet sát lề trái, thụt treo " + parameters.Hanging : "bullet";
        foreach (var paragraph in WordLocate.Paragraphs(context.Document, parameters.Paragraphs))
        {
            // A numbered list and a non-list paragraph both fail; actual tells them apart.
            if (paragraph.List?.Definition is not { IsBullet: true })
                return CheckResult.Fail("Đoạn \"" + SectionBreakAtCheck.Short(paragraph.Text) + "\" chưa là danh sách bullet.",
                    expected, paragraph.List is null ? "không phải danh sách" : "danh sách số");
            if (!parameters.AlignAtMargin)
                continue;
            // Bullet position is indent minus hanging: an indent of 720 with a hanging of 720 puts
            // the bullet at 0, the margin.
            var (indent, hanging) = WordLists.Indent(paragraph);
            var actual = "bullet cách lề " + WordLengths.Inches(indent - hanging) + ", thụt treo " + WordLengths.Inches(hanging);
            // With a hanging of 720, an indent of 740 gives 20 and passes, while 760 gives 40 and
            // fails; the hanging goes through NumberMatcher with the same tolerance.
            if (Math.Abs(indent - hanging) > Tolerance || !NumberMatcher.Matches(WordLengths.Twips(parameters.Hanging), hanging, Tolerance))
                return CheckResult.Fail("Bullet của đoạn \"" + SectionBreakAtCheck.Short(paragraph.Text) + "\" chưa sát lề trái hoặc đã đổi thụt treo.", expected, actual);
        }
        return CheckResult.Pass("Các đoạn đã thành danh sách bullet đúng yêu cầu.", expected, expected);
    }
}
