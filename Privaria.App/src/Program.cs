using System;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Privaria.App.Services;
using Velopack;
using Velopack.Locators;

namespace Privaria.App;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's lifecycle hooks: MUST be the first statement. On uninstall the app's
        // local data is removed before Velopack takes the installation away.
        var velopack = VelopackApp.Build();
        // The uninstall hook is registered only on Windows and must be in place before Run.
        if (OperatingSystem.IsWindows())
            velopack.OnBeforeUninstallFastCallback(_ =>
            {
                AppUpdater.RemoveLocalData(AppPaths.Default,
                    WorkspacePreparer.ForCurrentUser(AppPaths.Default.WorkRoot));
            });
        // Run handles Velopack's hook invocations, so Avalonia starts only after it returns.
        velopack.Run();

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, used by Program.Main above.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
