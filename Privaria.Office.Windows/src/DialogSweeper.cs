using System.Runtime.Versioning;
using Privaria.Exam.Package;
using Privaria.Office.Windows.Win32;

namespace Privaria.Office.Windows;

/// <summary>
/// Watches the visible top-level windows of a session's processes and answers the dialogs its
/// rules know: a rule's action closes the window (WM_CLOSE) or presses one of its buttons
/// (WM_COMMAND with the rule's command id). Messages are posted, never sent, so a hung dialog
/// cannot block the sweep.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class DialogSweeper : IDisposable
{
    private readonly ExamApp _app;
    private readonly DialogRuleSet _rules;
    private readonly Func<IReadOnlyCollection<int>> _targets;
    private readonly Action<string>? _log;
    private readonly TimeSpan _interval;
    private readonly Lock _sweepLock = new();
    private Timer? _timer;

    public DialogSweeper(
        ExamApp app,
        DialogRuleSet rules,
        Func<IReadOnlyCollection<int>> targets,
        Action<string>? log,
        TimeSpan interval)
    {
        _app = app;
        _rules = rules;
        _targets = targets;
        _log = log;
        _interval = interval;
    }

    /// <summary>Sweeps every interval on a pool thread until disposed.</summary>
    public void Start() => _timer ??= new Timer(_ => SweepQuietly(), null, TimeSpan.Zero, _interval);

    /// <summary>
    /// One pass over the target processes' windows; returns how many dialogs it answered.
    /// </summary>
    public int Sweep()
    {
        // The timer and a session waiting out prompts may sweep at once; one pass at a time keeps a
        // dialog from being answered twice.
        using var _ = _sweepLock.EnterScope();
        return SweepOnce();
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private int SweepOnce()
    {
        IReadOnlyCollection<int> targets = _targets();
        if (targets.Count == 0)
            return 0;

        int handled = 0;
        foreach (WindowInfo window in NativeMethods.GetVisibleTopLevelWindows(targets.Contains))
        {
            DialogRule? rule = _rules.Find(_app, window.ClassName, window.Title, () => AccessibleText.Read(window.Handle));
            if (rule is null)
                continue;

            bool posted = rule.Action == DialogAction.Command
                ? NativeMethods.PostMessage(window.Handle, NativeMethods.WM_COMMAND, rule.CommandId ?? 0, 0)
                : NativeMethods.PostMessage(window.Handle, NativeMethods.WM_CLOSE, 0, 0);
            if (!posted)
                continue;

            handled++;
            _log?.Invoke($"dialog: closed {rule.Name} \"{window.Title}\" (pid {window.ProcessId}) → {rule.Why ?? rule.Action.ToString()}");
        }

        return handled;
    }

    private void SweepQuietly()
    {
        // A tick that finds a pass still running (reading a dialog's text can take two seconds) is
        // skipped rather than queued behind it.
        if (!_sweepLock.TryEnter())
            return;
        try
        {
            SweepOnce();
        }
        catch (Exception e)
        {
            // A timer callback that throws would end the process; a failed pass is only logged and
            // the next one runs on schedule.
            _log?.Invoke($"dialog sweep failed: {e.Message}");
        }
        finally
        {
            _sweepLock.Exit();
        }
    }
}
