using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Privaria.App.Services;

/// <summary>
/// In-app updates over Velopack. The feed is the Exam Center's <c>updates/</c> folder; updates are
/// checked only when the app runs installed (packed with vpk), never in a dev run.
/// </summary>
public sealed class AppUpdater : IAppUpdater
{
    /// <summary>Set to 1 to accept an http:// feed (a test server); https is required otherwise.</summary>
    public const string AllowHttpVariable = "PRIVARIA_ALLOW_HTTP_UPDATES";

    private readonly UpdateManager _manager;
    private readonly bool _feedAllowed;
    private UpdateInfo? _update;

    public AppUpdater(string apiBaseUrl, bool allowHttp)
    {
        var feed = new Uri(new Uri(apiBaseUrl.TrimEnd('/') + "/", UriKind.Absolute), "updates/");
        _feedAllowed = feed.Scheme == Uri.UriSchemeHttps || (allowHttp && feed.Scheme == Uri.UriSchemeHttp);
        _manager = new UpdateManager(new SimpleWebSource(feed));
    }

    public bool CanUpdate => _manager.IsInstalled && _feedAllowed;

    /// <summary>The installed version, or the build's own version when not installed.</summary>
    public static string CurrentVersion =>
        (VelopackLocator.IsCurrentSet ? VelopackLocator.Current.CurrentlyInstalledVersion?.ToString() : null)
        // The build's version without the "+commit" the SDK appends.
        ?? typeof(AppUpdater).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            .Split('+')[0]
        ?? "0.0.0";

    public static bool HttpAllowedByEnvironment() =>
        Environment.GetEnvironmentVariable(AllowHttpVariable) == "1";

    /// <returns>The version available, or "" when there is none.</returns>
    public async Task<string> CheckAsync()
    {
        _update = await _manager.CheckForUpdatesAsync().ConfigureAwait(false);
        return _update?.TargetFullRelease.Version.ToString() ?? "";
    }

    public Task DownloadAsync(Action<int> progress) =>
        _manager.DownloadUpdatesAsync(_update ?? throw new InvalidOperationException("no update was found"), progress);

    public void RestartIntoUpdate() =>
        _manager.ApplyUpdatesAndRestart(_update?.TargetFullRelease);

    /// <summary>
    /// Uninstall: removes the work folders and everything under the app's root (sign-in,
    /// preferences, logs, queued results, sessions). Velopack allows 30 s; this never throws.
    /// </summary>
    public static void RemoveLocalData(AppPaths paths, WorkspacePreparer workspace)
    {
        try
        {
            workspace.CleanUp();
            if (Directory.Exists(paths.Root))
                Directory.Delete(paths.Root, recursive: true);
        }
        catch (Exception)
        {
            // Whatever is left cannot be helped from an uninstaller.
        }
    }
}
