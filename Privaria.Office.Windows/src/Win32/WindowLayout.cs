/*
 * Places an Office main window in a fraction of its monitor's work area and leaves the rest for a
 * panel above or below it. Apply sets per-monitor DPI awareness, restores a maximized or minimized
 * window, splits the work area with Compute and moves the window. It then compares the DWM visible
 * frame with the target and moves again through CompensateInvisibleFrame when they differ. Each
 * move and restore is followed by WaitUntil, which gives up silently after SettleTimeout.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Diagnostics;
using Privaria.Exam.Package;

namespace Privaria.Office.Windows.Win32;

public static class WindowLayout
{
    /// <summary>
    /// Caps each WaitUntil poll, which rechecks every 50 ms.
    /// </summary>
    private static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(2);

    private const byte VkF24 = 0x87;

    /// <summary>
    /// Stays 0 until the first EnsurePerMonitorDpiAwareness call sets it to 1.
    /// </summary>
    private static int _dpiAwarenessSet;

    public static LayoutPlan Compute(PixelRect workArea, LayoutOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Example: a work area from 0 to 1000 with OfficeFraction 0.7 gives officeHeight 700, so
        // with the panel on top the split is at 300 and Office gets 300–1000, and otherwise Office
        // gets 0–700. A half pixel rounds up, so 1001 × 0.5 gives 501.
        int officeHeight = (int)Math.Round(
            workArea.Height * options.OfficeFraction,
            MidpointRounding.AwayFromZero);
        int split = options.Panel == PanelPosition.Top
            ? workArea.Bottom - officeHeight
            : workArea.Top + officeHeight;
        PixelRect upper = workArea with { Bottom = split };
        PixelRect lower = workArea with { Top = split };
        return options.Panel == PanelPosition.Top
            ? new LayoutPlan(workArea, Office: lower, Panel: upper)
            : new LayoutPlan(workArea, Office: upper, Panel: lower);
    }

    /// <summary>
    /// Example: window 100,100,900,700 with visible frame 107,100,893,693 has insets of 7, 0, 7 and
    /// 7, so target 0,0,800,600 becomes -7,0,807,607 and the visible frame lands on the target.
    /// </summary>
    public static PixelRect CompensateInvisibleFrame(
        PixelRect target, PixelRect windowRect, PixelRect visibleFrame)
    {
        // The DWM frame is inset from the window rectangle by the invisible resize
        // frame on each side separately (it also grows on sides that butt against
        // screen edges). SetWindowPos must therefore be driven per axis.
        return new PixelRect(
            target.Left - (visibleFrame.Left - windowRect.Left),
            target.Top - (visibleFrame.Top - windowRect.Top),
            target.Right + (windowRect.Right - visibleFrame.Right),
            target.Bottom + (windowRect.Bottom - visibleFrame.Bottom));
    }

    [SupportedOSPlatform("windows")]
    public static void EnsurePerMonitorDpiAwareness()
    {
        // The atomic exchange means only one caller across threads makes the native call.
        if (Interlocked.Exchange(ref _dpiAwarenessSet, 1) == 0)
            NativeMethods.SetProcessDpiAwarenessContext(
                NativeMethods.PerMonitorAwareV2);
    }

    [SupportedOSPlatform("windows")]
    public static LayoutResult Apply(nint hWnd, LayoutOptions options, bool activate)
    {
        // Awareness is set before any coordinates are read, so monitor and window rectangles come
        // back in physical pixels.
        EnsurePerMonitorDpiAwareness();
        if (!NativeMethods.IsWindow(hWnd))
            throw new OfficeException($"Window 0x{hWnd:X} no longer exists");
        if (NativeMethods.IsZoomed(hWnd) || NativeMethods.IsIconic(hWnd))
        {
            // Restore first and wait for the state change to land before moving.
            NativeMethods.ShowWindowAsync(hWnd, NativeMethods.SW_RESTORE);
            WaitUntil(() =>
                !NativeMethods.IsZoomed(hWnd) && !NativeMethods.IsIconic(hWnd));
        }

        nint monitor = NativeMethods.MonitorFromWindow(
            hWnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var monitorInfo = new NativeMethods.MONITORINFO
        {
            cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>()
        };
        if (!NativeMethods.GetMonitorInfo(monitor, ref monitorInfo))
            throw new OfficeException("Cannot read the monitor work area");

        LayoutPlan plan = Compute(monitorInfo.rcWork.ToPixelRect(), options);
        MoveTo(hWnd, plan.Office);

        PixelRect windowRect = GetWindowRect(hWnd);
        // If DWM cannot report the frame, the window rectangle stands in and the second move uses
        // zero insets.
        PixelRect visibleFrame = GetVisibleFrame(hWnd) ?? windowRect;
        if (visibleFrame != plan.Office)
        {
            MoveTo(hWnd, CompensateInvisibleFrame(plan.Office, windowRect, visibleFrame));
            visibleFrame = GetVisibleFrame(hWnd) ?? GetWindowRect(hWnd);
        }

        if (activate)
            BringToFront(hWnd);

        return new LayoutResult(
            plan,
            visibleFrame,
            (int)NativeMethods.GetDpiForWindow(hWnd));
    }

    /// <summary>
    /// Any other ExamApp value throws ArgumentOutOfRangeException.
    /// </summary>
    public static string MainWindowClass(ExamApp app) => app switch
    {
        ExamApp.Word => "OpusApp",
        ExamApp.Excel => "XLMAIN",
        ExamApp.PowerPoint => "PPTFrameClass",
        _ => throw new ArgumentOutOfRangeException(nameof(app), app, null)
    };

    [SupportedOSPlatform("windows")]
    public static IReadOnlyList<WindowInfo> FindMainWindows(
        ExamApp app, int processId)
    {
        string windowClass = MainWindowClass(app);
        // The list can be empty or hold several windows of the process.
        return NativeMethods.GetVisibleTopLevelWindows(pid => pid == processId)
            .Where(w => w.ClassName == windowClass)
            .ToList();
    }

    [SupportedOSPlatform("windows")]
    public static void BringToFront(nint hWnd)
    {
        // A simulated key event (F24, which has no effect of its own) lets this
        // process pass the foreground-lock check.
        NativeMethods.keybd_event(VkF24, 0, 0, UIntPtr.Zero);
        NativeMethods.keybd_event(VkF24, 0,
            NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
        NativeMethods.SetForegroundWindow(hWnd);
    }

    [SupportedOSPlatform("windows")]
    private static void MoveTo(nint hWnd, PixelRect rect)
    {
        // SWP_ASYNCWINDOWPOS lets the call return without waiting for the window's own thread, so
        // completion is found by polling the rectangle, and activation is left to BringToFront.
        if (!NativeMethods.SetWindowPos(hWnd, 0,
                rect.Left, rect.Top, rect.Width, rect.Height,
                NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE
                | NativeMethods.SWP_ASYNCWINDOWPOS))
            throw new OfficeException(
                $"SetWindowPos failed with Win32 error {Marshal.GetLastWin32Error()}");
        WaitUntil(() => GetWindowRect(hWnd) == rect);
    }

    [SupportedOSPlatform("windows")]
    private static PixelRect GetWindowRect(nint hWnd)
    {
        return NativeMethods.GetWindowRect(hWnd, out NativeMethods.RECT rect)
            ? rect.ToPixelRect()
            : default;
    }

    [SupportedOSPlatform("windows")]
    private static PixelRect? GetVisibleFrame(nint hWnd)
    {
        // A nonzero HRESULT yields null rather than an exception.
        int result = NativeMethods.DwmGetWindowAttribute(
            hWnd, NativeMethods.DWMWA_EXTENDED_FRAME_BOUNDS,
            out NativeMethods.RECT rect, Marshal.SizeOf<NativeMethods.RECT>());
        return result == 0 ? rect.ToPixelRect() : null;
    }

    private static void WaitUntil(Func<bool> condition)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!condition() && stopwatch.Elapsed < SettleTimeout)
            Thread.Sleep(50);
    }
}
