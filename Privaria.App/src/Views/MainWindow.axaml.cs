using Avalonia.Controls;
using Avalonia.Interactivity;
using Privaria.App.ViewModels;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Views;

/// <summary>
/// Primary window for PRIVARIA 殺手 — update banner header, version footer and the current page.
/// Hosts the TaskPanelWindow while a task is in progress.
/// </summary>
public partial class MainWindow : Window, IShellWindows
{
    private TaskPanelWindow? _panel;
    private bool _closed;

    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>Primary monitor's working area (excludes taskbar) in physical px (the window's or
    /// the first screen where none is primary), falling back to 1920×1040 when no screen is reported.</summary>
    public PixelRect PrimaryWorkArea()
    {
        // Under X11 no screen may be marked primary; the window's own screen, or the first, serves.
        var screen = Screens?.Primary ?? Screens?.ScreenFromWindow(this) ?? Screens?.All.FirstOrDefault();
        var wa = screen?.WorkingArea ?? new Avalonia.PixelRect(0, 0, 1920, 1040);
        // The returned PixelRect is built from the right and bottom edges, not width and height; a
        // work area at X=100 with width 1820 gives Right=1920.
        return new PixelRect(wa.X, wa.Y, wa.Right, wa.Bottom);
    }

    /// <summary>Hide main window and show the task panel.</summary>
    public void ShowTaskPanel(TaskPanelViewModel panel)
    {
        // Panel windows are single-use (Avalonia cannot re-show a closed
        // window). Tear down any prior one first, then open the new panel
        // and hide the main window.
        CloseTaskPanel();
        _panel = new TaskPanelWindow { DataContext = panel };
        _panel.Show();
        // Hide only after the panel is shown, so a window stays on screen throughout.
        Hide();
    }

    /// <summary>Restore main window.</summary>
    public void CloseTaskPanel()
    {
        // Unhide + activate BEFORE closing the panel so the app always has a
        // visible window on screen; once this window is closed (at exit) nothing is shown again.
        if (!_closed)
        {
            Show();
            Activate();
        }
        // _panel is null on the first ShowTaskPanel or a repeated close, and then nothing is
        // closed.
        _panel?.CloseForGood();
        _panel = null;
    }

    protected override void OnClosed(EventArgs e)
    {
        _closed = true;
        base.OnClosed(e);
    }
}
