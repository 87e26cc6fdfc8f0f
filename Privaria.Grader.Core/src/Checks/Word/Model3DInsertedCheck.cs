/*
 * Grades 3D model insertion: a model must sit in the target paragraphs, it must be new compared
 * with the start document, and it may have to be inline. A model outside the area gives a separate
 * failure message.
 */
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "model3d_inserted")]
public sealed class Model3DInsertedCheck : WordCheck<Model3DInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, Model3DInsertedParameters parameters)
    {
        var document = context.Document;
        // Copies the locator with empty paragraphs included, so a model anchored in an empty
        // paragraph counts; the set allows fast membership tests.
        var area = WordLocate.Paragraphs(document, parameters.Paragraph with { IncludeEmpty = true }).ToHashSet();
        var models = document.Drawings.Where(d => d.Kind == DrawingKind.Model3D && area.Contains(d.Paragraph)).ToList();
        var expected = "mô hình 3D" + (parameters.Inline ? " In Line with Text" : "");
        if (models.Count == 0)
        {
            var elsewhere = document.Drawings.Count(d => d.Kind == DrawingKind.Model3D);
            return CheckResult.Fail(elsewhere > 0 ? "Mô hình 3D không nằm ở đoạn yêu cầu." : "Chưa chèn mô hình 3D.",
                expected, elsewhere > 0 ? "ở chỗ khác" : "không có");
        }

        // The total model count must rise over the start document; with one model at the start and
        // one now, a model already in place fails.
        if (context.HasStart && context.Start.Drawings.Count(d => d.Kind == DrawingKind.Model3D) >= document.Drawings.Count(d => d.Kind == DrawingKind.Model3D))
            return CheckResult.Fail("Chưa chèn mô hình 3D mới.", expected, "không có mô hình mới");

        // Without Inline any model in the area qualifies; with it, only the first inline one does.
        var suitable = models.FirstOrDefault(m => !parameters.Inline || m.IsInline);
        return CheckResult.From(suitable is not null,
            "Đã chèn mô hình 3D đúng chỗ.",
            "Mô hình 3D đang wrap " + models[0].Wrap + ", cần In Line with Text.",
            expected, suitable?.Wrap ?? models[0].Wrap);
    }
}
