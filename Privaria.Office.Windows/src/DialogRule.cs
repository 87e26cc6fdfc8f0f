using System.Collections.Generic;
using Privaria.Exam.Package;

namespace Privaria.Office.Windows;
/// <summary>
/// One row of the dialog-handler's data table. Adding a new dialog the
/// host has to close means appending one of these to <c>KnownRules</c> —
/// no service code changes.
///
/// <para>Each rule names three matchers that ALL have to be true before
/// Action fires:</para>
/// <list type="bullet">
///   <item><description><see cref="Apps"/> + <see cref="WindowClass"/>:
///     the cheap, cross-process filter EnumWindows uses to find candidate
///     HWNDs. Class must be exact (case-insensitive on the ordinal); apps
///     scope a rule to specific host(s).</description></item>
///   <item><description><see cref="TitleContains"/>: at least one of these
///     strings has to appear, case-insensitively, in the HWND's title.
///     Empty = no title check (classes are unique enough on 16.0 Click-to-Run).</description></item>
///   <item><description><see cref="TextContains"/>: at least ONE OF this
///     set has to appear, case-insensitively, somewhere in the dialog's
///     full descendant text. This is the "is this a recovery prompt or a
///     normal save dialog" check the service uses to avoid clicking the
///     wrong button on a look-alike modal.</description></item>
///   <item><description><see cref="Action"/> + <see cref="CommandId"/>:
///     what to do when matches. <see cref="DialogAction.Command"/>
///     drives a <c>&lt;Command&gt;/&lt;cmd&gt;</c> button via
///     WM_COMMAND. <see cref="DialogAction.Close"/> mirrors
///     WM_SYSCOMMAND+SC_CLOSE semantics for last-resort cleanup.</description></item>
/// </list>
/// </summary>
public sealed record DialogRule
{
    /// <summary>
    /// Stable, human-readable rule identifier (surfaces in the
    /// orchestrator's "dialog: closed Y → Z" log line). Keep it
    /// kebab/snake-case.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Optional one-line explanation of WHY this rule exists. Surfaces
    /// in the orchestrator log so the operator can see what we clicked
    /// and what we believed the dialog was.
    /// </summary>
    public string? Why { get; init; }

    /// <summary>
    /// Apps in which this rule applies. <c>Neutral</c> means "every
    /// host" — used for dialogs like the on-launch MsoWelcomeDlg that
    /// have observed-identical wire in Word, Excel, and PowerPoint.
    /// </summary>
    public required IReadOnlyList<ExamApp> Apps { get; init; }

    /// <summary>
    /// The exact <c>#32770</c>-style window class the dialog presents
    /// under. Case-sensitive at EnumWindows time (we ordinal-compare).
    /// </summary>
    public required string WindowClass { get; init; }

    /// <summary>
    /// Substrings of the window caption (HWND title). At least one of
    /// these needs to appear (case-insensitive). Empty array = no
    /// check — appropriate when the class is unique enough on its own.
    /// </summary>
    public IReadOnlyList<string> TitleContains { get; init; } = [];

    /// <summary>
    /// Substrings of any descendant text element. At least ONE of
    /// these needs to appear somewhere in the dialog. This is the
    /// "wording fingerprint" the service uses to disambiguate dialogs
    /// that share a window class (Excel's recovery prompt shares
    /// <c>bosa_sdm_XL9</c> with the Save As picker — title differs,
    /// CLASS doesn't, but "Save" string doesn't appear in the prompt,
    /// so we never click an AutoSave-off-no-path prompt's Save button).
    /// </summary>
    public IReadOnlyList<string> TextContains { get; init; } = [];

    /// <summary>What the handler should do when this rule matches.</summary>
    public DialogAction Action { get; init; }

    /// <summary>
    /// The WM_COMMAND ID to synthesize when Action is
    /// <see cref="DialogAction.Command"/>. Ignored for
    /// <see cref="DialogAction.Close"/>.
    /// </summary>
    public int? CommandId { get; init; }
}
