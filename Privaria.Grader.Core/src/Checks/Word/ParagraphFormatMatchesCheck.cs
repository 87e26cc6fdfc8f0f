/*
 * Grades whether a target paragraph carries a source paragraph's formatting, with both paragraphs
 * resolved from the parameters. Paragraph-level properties are compared first. Then the character
 * properties of each non-blank target run are compared. The first difference found returns a
 * failure that shows the described source and target properties.
 */
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "paragraph_format_matches")]
public sealed class ParagraphFormatMatchesCheck : WordCheck<ParagraphFormatMatchesParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ParagraphFormatMatchesParameters parameters)
    {
        WordDocumentView word = context.Document;
        WordParagraph source = WordLocate.Paragraph(word, parameters.Source);
        WordParagraph target = WordLocate.Paragraph(word, parameters.Target);

        // A locator pair that resolves to the very same paragraph object is treated as a parameter
        // error rather than graded.
        if (ReferenceEquals(source, target)) throw new CheckParameterException("source and target name the same paragraph");

        var sourceParagraphProps = WordFormatting.Paragraph(source);
        var targetParagraphProps = WordFormatting.Paragraph(target);
        if (WordFormatting.Difference(sourceParagraphProps, targetParagraphProps) is {} paragraphProblem)
        {
            return CheckResult.Fail($"Định dạng đoạn chưa giống đoạn nguồn: {paragraphProblem}.",
                WordFormatting.Describe(sourceParagraphProps), WordFormatting.Describe(targetParagraphProps));
        }

        // Every visible run of the target has to match the character formatting of the source's first visible run.
        TextPiece sourceRun = source.TextPieces.FirstOrDefault(p => p.Text.Trim().Length > 0);
        // When the source has no non-blank text, FirstOrDefault yields a default piece whose Run
        // is null. The character comparison is then skipped and paragraph properties alone decide.
        if (sourceRun.Run is not null)
        {
            // Each run's properties are resolved together with its own paragraph, so the source
            // and target runs are each read in their own paragraph's context.
            var sourceRunProps = WordFormatting.Run(source, sourceRun.Run);
            foreach (TextPiece targetRun in target.TextPieces.Where(p => p.Text.Trim().Length > 0))
            {
                var targetRunProps = WordFormatting.Run(target, targetRun.Run);
                if (WordFormatting.Difference(sourceRunProps, targetRunProps) is {} runProblem)
                    return CheckResult.Fail($"Định dạng chữ chưa giống đoạn nguồn: {runProblem}.",
                        WordFormatting.Describe(sourceRunProps), WordFormatting.Describe(targetRunProps));
            }
        }

        // A pass reports the paragraph descriptions, even when runs were also compared.
        return CheckResult.Pass("Đoạn đích đã có định dạng của đoạn nguồn.",
            WordFormatting.Describe(sourceParagraphProps), WordFormatting.Describe(targetParagraphProps));
    }
}
