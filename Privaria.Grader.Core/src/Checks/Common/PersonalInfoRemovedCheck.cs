/*
 * Checks that the listed personal document properties are empty and, when the exam requires it,
 * that the target app's own "remove personal info on save" flag is set in the package. Evaluate
 * collects any still-filled properties and a missing flag into one problem list, and the check
 * passes only when that list is empty. For Excel and PowerPoint, HasRemovePersonalInfoFlag reads
 * the flag from the main part; for Word, it reads the settings parts related to the main part.
 */
using System.Xml.Linq;

using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Common;

/// <summary>
/// Thuộc tính cá nhân đã bị xóa và (nếu đề yêu cầu) đã bật
/// "xóa thông tin cá nhân khi lưu" trong chính ứng dụng đích.
/// </summary>
[Check(ExamApp.Word, "personal_info_removed")]
[Check(ExamApp.PowerPoint, "personal_info_removed")]
[Check(ExamApp.Excel, "doc_inspected_personal_info")]
public sealed class PersonalInfoRemovedCheck : ICheck<PersonalInfoRemovedParameters>
{
    private static readonly XNamespace SpreadsheetNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace WordNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private const string WordSettingsRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings";

    public CheckResult Evaluate(CheckContext context, PersonalInfoRemovedParameters parameters)
    {
        DocumentProperties properties = context.Properties;
        // A name that does not resolve to a key is dropped here, so it never counts as remaining.
        var remaining = parameters.Props
            .Where(p => DocumentProperties.TryResolve(p, out var key) && !properties.IsEmpty(key))
            .ToList();

        // When RequireFlag is off, the package is not read and the flag counts as set.
        bool flagSet = !parameters.RequireFlag || HasRemovePersonalInfoFlag(context);

        var problems = new List<string>();
        if (remaining.Count > 0)
            problems.Add("vẫn còn thuộc tính " + string.Join(", ", remaining));
        if (!flagSet)
            problems.Add("chưa bật xóa thông tin cá nhân khi lưu");

        return CheckResult.From(problems.Count == 0,
            "Đã xóa thuộc tính tài liệu và thông tin cá nhân.",
            "Chưa xóa hết thông tin cá nhân: " + string.Join("; ", problems) + ".",
            "đã xóa", problems.Count == 0 ? "đã xóa" : string.Join("; ", problems));
    }

    /// <summary>Cờ nằm trong gói của chính ứng dụng: `workbookPr` (Excel), `removePersonalInfoOnSave` (PowerPoint), `removePersonalInformation` (Word, trong `settings.xml`).</summary>
    private static bool HasRemovePersonalInfoFlag(CheckContext context)
    {
        OpcPackageReader package = context.Package;
        string mainPart = package.MainPartName;
        switch (context.App)
        {
            case ExamApp.Excel:
                return IsTrue(package.ReadXml(mainPart).Root?.Element(SpreadsheetNs + "workbookPr")?.Attribute("filterPrivacy")?.Value);
            case ExamApp.PowerPoint:
                return IsTrue(package.ReadXml(mainPart).Root?.Attribute("removePersonalInfoOnSave")?.Value);
            case ExamApp.Word:
                // For Word, any one related settings part carrying the flag is enough. The element
                // alone means on, because a missing val attribute defaults to "true"; a missing
                // element means off.
                return package.RelatedParts(mainPart, WordSettingsRelationship)
                    .Select(part => package.ReadXml(part).Root?.Element(WordNs + "removePersonalInformation"))
                    .Any(flag => flag is not null && IsTrue(flag.Attribute(WordNs + "val")?.Value ?? "true"));
            default:
                // Only the three exam apps have a known flag location, so any other app value
                // throws.
                throw new ArgumentOutOfRangeException(nameof(context), context.App, null);
        }
    }

    /// <summary>
    /// Only these exact lowercase spellings count as true; a null or missing attribute value is
    /// false.
    /// </summary>
    private static bool IsTrue(string? value) => value is "1" or "true" or "on";
}
