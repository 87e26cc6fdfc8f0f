/*
 * Tests DialogRuleSet.Find, which takes an app, a window class, a title and a function that reads
 * the dialog's text, and returns the matching DialogRule or null. The default rules are checked
 * for the Office welcome dialog and the Excel recovery prompt, while a hand-built set checks rule
 * order and how often the text is read. The recovery cases show that the default rule applies only
 * to Excel, compares the window class case-sensitively, and matches its wording in English and in
 * Vietnamese.
 */
using Privaria.Exam.Package;

namespace Privaria.Office.Windows.Tests;

public class DialogRuleSetTests
{
    /// <summary>
    /// Throws if invoked, so a test passing it fails whenever Find reads the text; the welcome rule
    /// must therefore match on app, class and title alone.
    /// </summary>
    private static readonly Func<IReadOnlyList<string>> NoText = () => throw new InvalidOperationException("text read");

    [Theory]
    [InlineData(ExamApp.Word)]
    [InlineData(ExamApp.Excel)]
    [InlineData(ExamApp.PowerPoint)]
    public void The_welcome_dialog_is_closed_in_every_app_without_reading_its_text(ExamApp app)
    {
        var rule = DialogRuleSet.Default.Find(app, "MsoWelcomeDlg", "Microsoft Office", NoText);

        Assert.Equal("office-welcome", rule?.Name);
        Assert.Equal(DialogAction.Close, rule!.Action);
    }

    // Excel's recovery prompt and its Save As picker share one class; only the wording differs.
    [Theory]
    [InlineData(ExamApp.Excel, "bosa_sdm_XL9", "We found a problem with some content. Do you want us to try to RECOVER as much as we can?", "excel-recovery-prompt")]
    [InlineData(ExamApp.Excel, "bosa_sdm_XL9", "Chúng tôi có thể khôi phục nội dung của sổ làm việc", "excel-recovery-prompt")]
    [InlineData(ExamApp.Excel, "bosa_sdm_XL9", "File name|Save as type|Save", null)]
    [InlineData(ExamApp.Word, "bosa_sdm_XL9", "Do you want us to try to recover?", null)]
    [InlineData(ExamApp.Excel, "BOSA_SDM_XL9", "Do you want us to try to recover?", null)]
    public void The_default_rules_tell_a_recovery_prompt_from_a_look_alike(ExamApp app, string windowClass, string text, string? name) =>
        Assert.Equal(name, DialogRuleSet.Default.Find(app, windowClass, "Microsoft Excel", () => text.Split('|'))?.Name);

    [Theory]
    [InlineData("Convert File", new[] { "anything" }, "by-title")]
    [InlineData("Microsoft Word", new[] { "Word found unreadable content" }, "by-text")]
    [InlineData("Microsoft Word", new[] { "Save changes?" }, null)]
    public void The_first_rule_whose_class_title_and_text_all_match_wins(string title, string[] text, string? name)
    {
        // "Convert File" matches by-title through the lowercase "convert file", so title matching
        // ignores case, and by-title's empty text list accepts any text. "Save changes?" misses
        // by-text, and the last rule needs class OpusApp rather than #32770, so Find returns null.
        var rules = new DialogRuleSet(
        [
            Rule("by-title", titles: ["convert file"]),
            Rule("by-text", texts: ["unreadable"]),
            Rule("fallback-for-other-class", windowClass: "OpusApp"),
        ]);
        int reads = 0;

        var rule = rules.Find(ExamApp.Word, "#32770", title, () => { reads++; return text; });

        Assert.Equal(name, rule?.Name);
        // At most one read across all three rules, so Find must reuse the text it has read instead
        // of calling the function once per rule.
        Assert.True(reads <= 1);
    }

    private static DialogRule Rule(string name, string windowClass = "#32770", string[]? titles = null, string[]? texts = null) =>
        new()
        {
            Name = name,
            Apps = [ExamApp.Word],
            WindowClass = windowClass,
            TitleContains = titles ?? [],
            TextContains = texts ?? [],
            Action = DialogAction.Command,
            CommandId = 2,
        };
}
