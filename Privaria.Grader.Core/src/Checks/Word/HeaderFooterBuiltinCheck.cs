/*
 * Grades whether a Word document uses a calibrated built-in header or footer template. It finds
 * the calibrated fingerprint whose kind matches and whose slugged name matches the parameter.
 * Every distinct part referenced with type "default" must then contain all of that fingerprint's
 * features. When the exam sets the different-first-page option, it also checks the first section's
 * titlePg flag and the first-page part's text against the wanted setting. The first rule that
 * fails returns a failure; otherwise the check passes.
 */
using System.Linq;
using Privaria.Grader.Core.Calibration;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// word.header_footer_builtin: dùng mẫu HEADER/FOOTER dựng sẵn. Mọi part mà <c>w:headerReference</c>/<c>w:footerReference</c>
/// loại default trỏ tới phải có đủ bộ tính năng của mẫu đã calibrate; nếu đề yêu cầu, trang đầu phải khớp bật/tắt khác trang đầu.
/// </summary>
[Check(ExamApp.Word, "header_footer_builtin")]
public sealed class HeaderFooterBuiltinCheck : WordCheck<HeaderFooterBuiltinParameters>
{
    internal const string Table = "header-footer";

    internal override CheckResult Grade(WordCheckContext context, HeaderFooterBuiltinParameters parameters)
    {
        var document = context.Document;
        var kind = parameters.Kind == HeaderFooterKind.Header ? "header" : "footer";
        var table = CalibrationTable.Load(ExamApp.Word, Table);
        // Both names are passed through StyleSetAppliedCheck.Slug before comparing, and a name
        // with no calibrated entry is a parameter error, not a failed grade.
        var reference = table.Entries.Select(entry => table.Get<HeaderFooterFingerprint>(entry.Key))
            .FirstOrDefault(f => f.Kind == kind && StyleSetAppliedCheck.Slug(f.Name) == StyleSetAppliedCheck.Slug(parameters.Name))
            ?? throw new CheckParameterException(kind + " '" + parameters.Name + "' is not calibrated");
        var expectedWhat = kind + " " + reference.Name + (parameters.DifferentFirstPage == true ? ", khác trang đầu" : "");
        var references = document.HeaderFooterParts().Where(p => p.Kind == kind).ToList();
        var usedDefault = references.Where(p => p.Type == "default").ToList();
        if (usedDefault.Count == 0)
        {
            return CheckResult.Fail("Tài liệu chưa có " + kind + ".", expectedWhat, "không có");
        }

        foreach (var partPath in usedDefault.Select(p => p.Part).Distinct())
        {
            // Only features listed in the fingerprint are required, so extra features in the part
            // do not fail it, and at most three missing ones are reported.
            var missing = reference.Features.Except(HeaderFooterFeatures.Read(document.Package.ReadXml(partPath).Root!)).ToList();
            if (missing.Count > 0)
            {
                return CheckResult.Fail(kind + " chưa phải mẫu " + reference.Name + ".", expectedWhat, "thiếu " + string.Join(", ", missing.Take(3)));
            }
        }

        if (parameters.DifferentFirstPage is { } wanted)
        {
            // Only section 0 is inspected, and an absent titlePg element counts as off.
            var titlePage = WordNames.OnOff(document.Sections[0].Properties.Element(WordNames.W + "titlePg")) ?? false;
            var firstPartPath = references.FirstOrDefault(p => p is { SectionIndex: 0, Type: "first" }).Part;
            // A first-page part that is absent or has only whitespace text counts as hidden.
            var firstHidden = firstPartPath == null || WordText.Of(document.Package.ReadXml(firstPartPath).Root!).Trim().Length == 0;
            if (wanted && !(titlePage && firstHidden))
            {
                return CheckResult.Fail("Trang 1 vẫn hiện " + kind + " (chưa chọn Different First Page).", expectedWhat, "có ở trang 1");
            }

            // When the option must be off, only the titlePg flag is checked and the first-page
            // part's content is ignored.
            if (!wanted && titlePage)
            {
                return CheckResult.Fail(kind + " chưa hiện ở trang 1 (đang bật Different First Page).", expectedWhat, "khác trang đầu");
            }
        }

        return CheckResult.Pass("Đã dùng " + kind + " " + reference.Name + ".", expectedWhat, expectedWhat);
    }
}
