using System;
using System.IO;

namespace Privaria.App.Services;

/// <summary>
/// Where the app keeps its own files: everything lives under one root, so uninstall can remove
/// it all at once (see <see cref="AppUpdater.RemoveLocalData"/>).
/// </summary>
public sealed class AppPaths(string root)
{
    /// <summary>The per-user root, the same folder the Office process list and the token store name.</summary>
    public static AppPaths Default { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrivariaPractice"));

    public string Root { get; } = root;

    /// <summary>The projects' work files, laid out by <see cref="WorkspacePreparer"/>.</summary>
    public string WorkRoot => Path.Combine(Root, "work");

    public string LogFile => Path.Combine(Root, "logs", "privaria.log");

    /// <summary>The saved refresh token (Windows only).</summary>
    public string TokenFile => Path.Combine(Root, "token.bin");

    public string PreferencesFile => Path.Combine(Root, "preferences.json");

    /// <summary>Results waiting to be sent.</summary>
    public string QueueDir => Path.Combine(Root, "queue");

    /// <summary>One folder per attempt (the downloaded and decrypted package).</summary>
    public string SessionsRoot => Path.Combine(Root, "sessions");
}
