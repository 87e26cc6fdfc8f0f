/*
 * Grades single-check tasks on small OOXML documents for the two common checks.
 * doc_property_equals reads core, app and custom properties. personal_info_removed, called
 * doc_inspected_personal_info for Excel, needs the personal properties empty and, by default, the
 * app's remove-on-save flag set. Grade wraps one check JSON in a one-task package with
 * GraderTests.Package, grades task t1 on the document through ExamGrader.Default and returns the
 * first check result. Expected messages are the Vietnamese texts the checks produce.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Tests.Core;

public sealed class CommonChecksTests : IDisposable
{
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    /// <summary>
    /// OutputDir is empty here. Only the result of the first check is returned, because each test
    /// gives a single check.
    /// </summary>
    private CheckResult Grade(ExamApp app, string document, string check)
    {
        ExamPackage package = GraderTests.Package(app,
            $$"""[{"taskId":"t1","prompt":{"vi":"T"},"checks":[{{check}}]}]""");
        return ExamGrader.Default.GradeTask(package, "p1", "t1", new GradingInput { WorkFiles = [document], OutputDir = "" }).Checks[0];
    }

    /// <summary>
    /// The title has spaces around it and a doubled inner space, lastModifiedBy is empty, and there
    /// is one app property and one custom property with a non-ASCII name.
    /// </summary>
    private static readonly OoxmlPart[] Properties =
    [
        OoxmlBuilder.CoreProperties("<dc:title> Báo  cáo </dc:title><dc:creator>An</dc:creator><cp:lastModifiedBy></cp:lastModifiedBy>"),
        OoxmlBuilder.AppProperties("<Company>Privaria</Company>"),
        OoxmlBuilder.CustomProperties(("Dự án", "Alpha")),
    ];

    [Theory]
    [InlineData(ExamApp.Word, """{"type":"doc_property_equals","prop":"title","value":"Báo cáo"}""", GradeStatus.Pass)]
    [InlineData(ExamApp.Excel, """{"type":"doc_property_equals","prop":"company","value":"privaria","ignoreCase":true}""", GradeStatus.Pass)]
    [InlineData(ExamApp.Excel, """{"type":"doc_property_equals","prop":"company","value":"privaria"}""", GradeStatus.Fail)]
    [InlineData(ExamApp.PowerPoint, """{"type":"doc_property_equals","prop":"custom:Dự án","value":"Alpha"}""", GradeStatus.Pass)]
    [InlineData(ExamApp.PowerPoint, """{"type":"doc_property_equals","prop":"Title","value":"Báo cáo","collapseWhitespace":false}""", GradeStatus.Fail)]
    public void Doc_property_equals_compares_core_app_and_custom_properties(ExamApp app, string check, GradeStatus expected)
    {
        string document = OoxmlBuilder.Minimal(temp.File("doc"), app, Properties);

        Assert.Equal(expected, Grade(app, document, check).Status);
    }

    [Fact]
    public void Doc_property_equals_names_a_missing_property()
    {
        string document = OoxmlBuilder.Minimal(temp.File("doc"), ExamApp.Word);

        CheckResult result = Grade(ExamApp.Word, document, """{"type":"doc_property_equals","prop":"subject","value":"x"}""");

        // A missing property fails with a message that names it, and Actual stays null.
        Assert.Equal((GradeStatus.Fail, "Tài liệu chưa có thuộc tính 'subject'.", null), (result.Status, result.Message, result.Actual));
    }

    /// <summary>The remove-personal-information flag as each app writes it.</summary>
    private string Document(ExamApp app, bool flag, string core)
    {
        // Each call gets a unique file name, because one test builds four documents.
        string path = temp.File(Guid.NewGuid().ToString("N"));
        OoxmlPart props = OoxmlBuilder.CoreProperties(core);
        string on = flag ? "1" : "0";
        // Each app stores the flag in its own place: w:removePersonalInformation in Word settings,
        // filterPrivacy on workbookPr in Excel, and removePersonalInfoOnSave on the presentation
        // in PowerPoint.
        return app switch
        {
            ExamApp.Word => OoxmlBuilder.Docx(path, OoxmlBuilder.WordDocument(""), props,
                new OoxmlPart("word/settings.xml",
                    $"<w:settings xmlns:w=\"{OoxmlBuilder.W}\"><w:removePersonalInformation w:val=\"{on}\"/></w:settings>",
                    OoxmlBuilder.SettingsRel)),
            ExamApp.Excel => OoxmlBuilder.Xlsx(path,
                $"<workbook xmlns=\"{OoxmlBuilder.S}\"><workbookPr filterPrivacy=\"{on}\"/><sheets/></workbook>", props),
            _ => OoxmlBuilder.Pptx(path,
                $"<p:presentation xmlns:p=\"{OoxmlBuilder.P}\" removePersonalInfoOnSave=\"{on}\"/>", props),
        };
    }

    [Theory]
    [InlineData(ExamApp.Word, "personal_info_removed")]
    [InlineData(ExamApp.Excel, "doc_inspected_personal_info")]
    [InlineData(ExamApp.PowerPoint, "personal_info_removed")]
    public void Personal_info_removed_needs_empty_properties_and_the_app_flag(ExamApp app, string type)
    {
        string check = $$"""{"type":"{{type}}"}""";

        // A whitespace-only lastModifiedBy counts as empty, so this document passes.
        CheckResult clean = Grade(app, Document(app, true, "<cp:lastModifiedBy> </cp:lastModifiedBy>"), check);
        CheckResult named = Grade(app, Document(app, true, "<dc:creator>An</dc:creator>"), check);
        // The properties are empty but the flag is off, so the failure names the missing flag
        // instead.
        CheckResult noFlag = Grade(app, Document(app, false, ""), check);
        // requireFlag false skips the flag test, so the same document passes.
        CheckResult flagNotRequired = Grade(app, Document(app, false, ""), $$"""{"type":"{{type}}","requireFlag":false}""");

        Assert.Equal(GradeStatus.Pass, clean.Status);
        Assert.Equal("Chưa xóa hết thông tin cá nhân: vẫn còn thuộc tính creator.", named.Message);
        Assert.Equal("Chưa xóa hết thông tin cá nhân: chưa bật xóa thông tin cá nhân khi lưu.", noFlag.Message);
        Assert.Equal(GradeStatus.Pass, flagNotRequired.Status);
    }

    [Fact]
    public void Word_settings_flag_without_val_is_on()
    {
        // The settings element has no w:val, so it must count as on.
        string path = OoxmlBuilder.Docx(temp.File("w.docx"), OoxmlBuilder.WordDocument(""),
            new OoxmlPart("word/settings.xml", $"<w:settings xmlns:w=\"{OoxmlBuilder.W}\"><w:removePersonalInformation/></w:settings>",
                OoxmlBuilder.SettingsRel));

        Assert.Equal(GradeStatus.Pass, Grade(ExamApp.Word, path, """{"type":"personal_info_removed"}""").Status);
    }

    [Theory]
    [InlineData("""{"type":"personal_info_removed","props":[],"requireFlag":false}""",
        "props is empty and requireFlag is false, so nothing would be checked")]
    [InlineData("""{"type":"personal_info_removed","props":["creator","owner","owner"]}""",
        "prop 'owner' is not a document property; prop 'owner' is not a document property")]
    public void Personal_info_removed_rejects_parameters_that_check_nothing(string check, string problems)
    {
        string document = OoxmlBuilder.Minimal(temp.File("d.docx"), ExamApp.Word);

        // A parameter problem becomes the check's message, with a fixed prefix asking for the exam
        // to be fixed.
        Assert.Equal("Tham số của check không hợp lệ, cần sửa đề: " + problems, Grade(ExamApp.Word, document, check).Message);
    }
}
