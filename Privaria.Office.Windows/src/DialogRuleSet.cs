using Privaria.Exam.Package;

namespace Privaria.Office.Windows;

/// <summary>
/// The rules a session's <see cref="DialogSweeper"/> answers dialogs with, tried in order; the
/// first rule that matches a window decides what happens to it.
/// </summary>
public sealed class DialogRuleSet
{
    /// <summary>
    /// The dialogs known to block automation. Adding one is appending a row here.
    /// </summary>
    public static IReadOnlyList<DialogRule> KnownRules { get; } =
    [
        new DialogRule
        {
            Name = "office-welcome",
            Why = "first-run welcome dialog shown at launch; it blocks the COM start",
            Apps = [ExamApp.Word, ExamApp.Excel, ExamApp.PowerPoint],
            WindowClass = "MsoWelcomeDlg",
            Action = DialogAction.Close,
        },
        new DialogRule
        {
            Name = "excel-recovery-prompt",
            Why = "Excel offers to recover a workbook; closing it declines and opens the file as is",
            Apps = [ExamApp.Excel],
            // The Save As picker shares this class; only the recovery wording tells them apart.
            WindowClass = "bosa_sdm_XL9",
            TextContains = ["recover", "khôi phục"],
            Action = DialogAction.Close,
        },
    ];

    public static DialogRuleSet Default { get; } = new(KnownRules);

    public DialogRuleSet(IEnumerable<DialogRule> rules)
    {
        Rules = [.. rules];
    }

    public IReadOnlyList<DialogRule> Rules { get; }

    /// <summary>
    /// The first rule for the app whose class, title and text all match the window, or null.
    /// The dialog's text is read at most once, and only when a rule that asks for it has already
    /// matched class and title, since reading it walks the dialog's accessibility tree.
    /// </summary>
    public DialogRule? Find(ExamApp app, string windowClass, string title, Func<IReadOnlyList<string>> readText)
    {
        var text = new Lazy<IReadOnlyList<string>>(readText);
        return Rules.FirstOrDefault(rule =>
            rule.Apps.Contains(app)
            && string.Equals(rule.WindowClass, windowClass, StringComparison.Ordinal)
            && (rule.TitleContains.Count == 0 || rule.TitleContains.Any(t => title.Contains(t, StringComparison.OrdinalIgnoreCase)))
            && (rule.TextContains.Count == 0 || rule.TextContains.Any(t =>
                text.Value.Any(s => s.Contains(t, StringComparison.OrdinalIgnoreCase)))));
    }
}
