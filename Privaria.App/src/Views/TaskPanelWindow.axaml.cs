/*
 * Keeps a panel window placed on the rectangle that a layout plan assigns it, and keeps it above
 * other windows. On opening it uses the session's last layout, or otherwise computes a plan from a
 * screen's working area with default options. Later plans arrive through the view model's
 * PlacementChanged event, which is rewired whenever the data context changes.
 */
using Avalonia;
using Avalonia.Controls;
using Privaria.App.ViewModels;
using Privaria.Office.Windows.Win32;
using PixelRect = Privaria.Office.Windows.Win32.PixelRect;

namespace Privaria.App.Views;

public partial class TaskPanelWindow : Window
{
    /// <summary>
    /// Set only by CloseForGood; while it is false, OnClosing cancels every close request.
    /// </summary>
    bool _closingForGood;
    TaskPanelViewModel? _model;

    public TaskPanelWindow()
    {
        InitializeComponent();
    }

    public void CloseForGood()
    {
        _closingForGood = true;
        Close();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detach from the previous model first, so a replaced model can no longer move this
        // window.
        if (_model is not null) _model.PlacementChanged -= OnPlacementChanged;
        _model = DataContext as TaskPanelViewModel;
        if (_model is not null) _model.PlacementChanged += OnPlacementChanged;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        var layout = _model?.Session.LastLayout;
        if (layout != null)
        {
            Place(layout.Plan.Panel);
            return;
        }

        // Under X11 no screen may be marked primary; the window's own screen, or the first, serves.
        var screen = Screens.Primary ?? Screens.ScreenFromWindow(this) ?? Screens.All.FirstOrDefault();
        if (screen != null)
        {
            var a = screen.WorkingArea;
            var plan = WindowLayout.Compute(new PixelRect(a.X, a.Y, a.Right, a.Bottom), new LayoutOptions());
            Place(plan.Panel);
        }
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (!_closingForGood) e.Cancel = true;
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        if (_model is not null) _model.PlacementChanged -= OnPlacementChanged;
        base.OnClosed(e);
    }

    private void OnPlacementChanged(object? sender, LayoutResult layout) => Place(layout.Plan.Panel);

    private void Place(PixelRect panel)
    {
        Position = new PixelPoint(panel.Left, panel.Top);
        // Position is in device pixels but Width and Height are scaled units, so a 600-pixel-wide
        // panel at scaling 1.5 gets Width 400; a scaling of zero or less falls back to 1.
        double scale = DesktopScaling > 0 ? DesktopScaling : 1;
        Width = panel.Width / scale;
        Height = panel.Height / scale;
        // Clearing Topmost first makes the next assignment a real change, so the window is raised
        // again even when it was already topmost.
        Topmost = false;
        Topmost = true;
    }
}
