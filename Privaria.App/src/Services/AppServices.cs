using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Privaria.Exam.Package;
using Privaria.Office.Windows;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Services;

/// <summary>The user's saved choices: interface language and task text size.</summary>
public sealed record AppPreferences
{
    public string UiLanguage { get; init; } = "vi";
    public double TaskFontSize { get; init; } = 14;
}

/// <summary>
/// The services the screens share, built once at start-up: the API client, the result queue,
/// the workspace, the package downloader, the saved preferences and the Office session factory.
/// </summary>
public sealed class AppServices
{
    private static readonly JsonSerializerOptions PreferencesJson = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    private readonly Func<PixelRect> _workArea;

    public AppServices(AppPaths paths, ApiClient api, Func<PixelRect> workArea)
    {
        Paths = paths;
        Api = api;
        _workArea = workArea;
        Queue = new ResultQueue(paths.QueueDir);
        Workspace = WorkspacePreparer.ForCurrentUser(paths.WorkRoot);
        Downloader = new PackageDownloader(api);
        Preferences = LoadPreferences(paths.PreferencesFile);
    }

    /// <param name="workArea">The screen's work area, which the Office window is laid out in.</param>
    public static AppServices Create(AppPaths paths, AppSettings settings, ITokenStore tokens, Func<PixelRect> workArea)
        => new(paths, new ApiClient(settings.ApiBaseUrl, tokens), workArea);

    public AppPaths Paths { get; }
    public ApiClient Api { get; }
    public ResultQueue Queue { get; }
    public WorkspacePreparer Workspace { get; }
    public PackageDownloader Downloader { get; }

    /// <summary>Always holds a supported interface language.</summary>
    public AppPreferences Preferences { get; private set; }

    /// <summary>Switch the interface language now and remember it for the next start.</summary>
    public void SetUiLanguage(string code)
    {
        Localizer.Instance.Language = code;
        UpdatePreferences(p => p with { UiLanguage = code });
    }

    public void UpdatePreferences(Func<AppPreferences, AppPreferences> change)
    {
        Preferences = change(Preferences);
        try
        {
            Directory.CreateDirectory(Paths.Root);
            File.WriteAllText(Paths.PreferencesFile, JsonSerializer.Serialize(Preferences, PreferencesJson));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The choice still holds for this run.
            AppLog.Write($"preferences not saved: {e.Message}");
        }
    }

    private static AppPreferences LoadPreferences(string file)
    {
        AppPreferences? loaded = null;
        try
        {
            if (File.Exists(file))
                loaded = JsonSerializer.Deserialize<AppPreferences>(File.ReadAllText(file), PreferencesJson);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            AppLog.Write($"preferences not read: {e.Message}");
        }
        loaded ??= new AppPreferences();
        // A language the app no longer offers would make the Localizer throw at start.
        return Localizer.SupportedLanguages.Contains(loaded.UiLanguage)
            ? loaded
            : loaded with { UiLanguage = Localizer.SupportedLanguages[0] };
    }

    /// <summary>
    /// What an earlier run may have left: work files, decrypted packages of attempts that never
    /// ended, and Office processes it started.
    /// </summary>
    public void CleanUpLeftovers()
    {
        Workspace.CleanUp();
        if (Directory.Exists(Paths.SessionsRoot))
        {
            foreach (var dir in Directory.GetDirectories(Paths.SessionsRoot))
                WorkspacePreparer.TryDeleteDirectory(dir);
        }
        if (OperatingSystem.IsWindows())
        {
            foreach (var stopped in ProcessTracker.Default.StopOrphans())
                AppLog.Write($"stopped leftover {stopped.ProcessName} ({stopped.ProcessId})");
        }
    }

    /// <summary>
    /// The Office session for an exam's app: Office over COM on Windows; elsewhere a stand-in that
    /// opens nothing, and the candidate edits the work file with any editor.
    /// </summary>
    public IOfficeSession StartOffice(ExamApp app)
    {
        if (OperatingSystem.IsWindows())
            return OfficeSessions.Start(app, new OfficeSessionOptions { Log = AppLog.Write });
        return new FakeOfficeSession(app, _workArea);
    }

    /// <summary>The system calculator; only Windows has one to open.</summary>
    public static void OpenCalculator()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            Process.Start(new ProcessStartInfo("calc.exe") { UseShellExecute = true })?.Dispose();
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            AppLog.Write($"calculator: {e.Message}");
        }
    }
}
