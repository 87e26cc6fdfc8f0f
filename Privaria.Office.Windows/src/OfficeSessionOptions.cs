using System;

namespace Privaria.Office.Windows;

/// <summary>
/// Immutable bundle of knobs that govern how the PowerPoint, Word and Excel
/// sessions drive Microsoft Office over COM.
/// </summary>
public sealed record OfficeSessionOptions
{
    /// <summary>
    /// Optional per-session log delegate. Default: no log.
    /// </summary>
    public Action<string>? Log { get; init; }

    /// <summary>
    /// Dialog handling rules for the session. Default:
    /// <c>DialogRuleSet.Default</c>.
    /// </summary>
    public DialogRuleSet DialogRules { get; init; }

    /// <summary>
    /// Strategy governing which <c>OFFICE*.EXE</c> processes are treated as
    /// "ours". Default: <c>ProcessTracker.Default</c>.
    /// </summary>
    public ProcessTracker Tracker { get; init; }

    /// <summary>
    /// Whether a PowerPoint session may attach to an already running, busy
    /// PowerPoint. Default: <see langword="false"/>.
    /// </summary>
    public bool AttachToBusyPowerPoint { get; init; }

    /// <summary>
    /// Deadline applied while bringing Office up. Default: 60 seconds.
    /// </summary>
    public TimeSpan StartTimeout { get; init; }

    /// <summary>
    /// Deadline applied during document open. Default: 90 seconds.
    /// </summary>
    public TimeSpan OpenTimeout { get; init; }

    /// <summary>
    /// Deadline applied during save. Default: 60 seconds.
    /// </summary>
    public TimeSpan SaveTimeout { get; init; }

    /// <summary>
    /// Deadline applied during document close. Default: 30 seconds.
    /// </summary>
    public TimeSpan CloseTimeout { get; init; }

    /// <summary>
    /// Deadline applied during the dispose / quit chain. Default: 30 seconds.
    /// </summary>
    public TimeSpan QuitTimeout { get; init; }

    /// <summary>
    /// Liveness timeout of the session's watchdog. Default: 2 minutes.
    /// </summary>
    public TimeSpan LiveTimeout { get; init; }

    /// <summary>
    /// How often the shared Office process sweep fires. Default: 1 second.
    /// </summary>
    public TimeSpan SweepInterval { get; init; }

    /// <summary>
    /// Applies the default values to a freshly-built record.
    /// </summary>
    public OfficeSessionOptions()
    {
        this.DialogRules = DialogRuleSet.Default;

        this.Tracker = ProcessTracker.Default;

        this.StartTimeout = TimeSpan.FromSeconds(60);

        this.OpenTimeout = TimeSpan.FromSeconds(90);

        this.SaveTimeout = TimeSpan.FromSeconds(60);

        this.CloseTimeout = TimeSpan.FromSeconds(30);

        this.QuitTimeout = TimeSpan.FromSeconds(30);

        this.LiveTimeout = TimeSpan.FromMinutes(2);

        this.SweepInterval = TimeSpan.FromSeconds(1);
    }
}
