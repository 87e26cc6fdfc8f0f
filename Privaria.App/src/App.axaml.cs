/*
 * Wires the desktop app together at startup. It points logging at the per-user log file, loads
 * settings from next to the executable, and keeps tokens with DPAPI on Windows or in memory
 * elsewhere. It then builds the main window, the services and the shell view model, in that order.
 * The window comes first because its primary work area is passed into service creation. Cleanup
 * runs from the lifetime's Exit handler.
 */
using System;
using System.IO;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Privaria.App.Services;
using Privaria.App.ViewModels;
using Privaria.App.Views;

namespace Privaria.App;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var paths = AppPaths.Default;
            // Set before the first Write, so the start entry goes to the log file.
            AppLog.File = paths.LogFile;
            AppLog.Write($"start {AppUpdater.CurrentVersion} on {Environment.OSVersion}");
            var settings = AppSettings.Load(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
            ITokenStore tokens = OperatingSystem.IsWindows()
                ? new DpapiTokenStore(paths.TokenFile)
                : new MemoryTokenStore();
            var window = new MainWindow();
            // Services need the window's work area, so the window must already exist here.
            var services = AppServices.Create(paths, settings, tokens, window.PrimaryWorkArea);
            // Replay the persisted UI language before the first view is built, so
            // even the first screen shows the user's chosen language.
            Localizer.Instance.Language = services.Preferences.UiLanguage;
            services.CleanUpLeftovers();
            var shell = new MainWindowViewModel(services, window,
                new AppUpdater(settings.ApiBaseUrl, AppUpdater.HttpAllowedByEnvironment()));
            window.DataContext = shell;
            desktop.MainWindow = window;
            // Closing the main window ends the application, which raises the Exit event handled
            // below.
            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Exit is the single shutdown point: end the session and release the API client.
            desktop.Exit += (_, _) =>
            {
                shell.EndSession();
                services.Api.Dispose();
                AppLog.Write("exit");
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
