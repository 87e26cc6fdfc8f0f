using Privaria.Exam.Package;
using Privaria.Office.Windows;

namespace Privaria.App.Services;

/// <summary>The folders a project's files are put in before a launch.</summary>
public sealed class WorkspacePreparer
{
    /// <summary>Shared folders get a folder of our own, so cleanup never empties the
    /// user's own folders.</summary>
    public const string FolderName = "PrivariaPractice";
    /// <summary>
    /// The marker's presence is the sole proof that CleanUp may delete a folder.
    /// </summary>
    public const string MarkerFileName = ".privaria-practice-owned";

    /// <param name="workRoot">This run's isolated project folder: the start files.</param>
    /// <param name="userFolder">Where a resource saved under `user` lands, given the current
    /// user's folders. The server never names those locations; see <see cref="ForCurrentUser"/>.</param>
    public WorkspacePreparer(string workRoot, Func<ResourceFolder, string> userFolder)
    {
        _userFolder = userFolder;
        WorkRoot = workRoot;
    }

    /// <summary>A preparer using this machine's own folders for `user` resources.</summary>
    public static WorkspacePreparer ForCurrentUser(string workRoot) =>
        new(workRoot, DefaultUserFolder);

    private readonly Func<ResourceFolder, string> _userFolder;

    public string WorkRoot { get; }

    /// <summary>Where a resource saved under one of the shared `user` folders lands.</summary>
    public string ResourceDir(ResourceFolder folder)
    {
        // With ForCurrentUser, Models3d is always rooted under the profile, while the other
        // folders can come back empty when the system has none.
        string user = _userFolder(folder);

        // An unmapped folder is empty or relative; writing "" would land resources in the
        // process's working directory, so fall back to the project folder.
        return !string.IsNullOrWhiteSpace(user) && Path.IsPathRooted(user)
            ? Path.Combine(user, FolderName)
            : WorkRoot;
    }

    /// <summary>
    /// Copies the project's start files into a fresh folder of their own and points each
    /// downloaded resource into place. Wipes the folder first so a dismissed previous run
    /// can't leave its files behind. Copies are what the exam edits, so cleanup removes
    /// them with the folder instead of restoring a backup.
    /// </summary>
    /// <remarks>
    /// A resource is tracked in <see cref="PreparedProject.Resources"/> (not
    /// <c>WorkFiles</c>), so rolling the start files back doesn't also copy over a resource
    /// the user was editing.
    /// </remarks>
    public PreparedProject Prepare(string packageDir, ExamProject project, string language)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Created before the project subfolder, so WorkRoot gets its own marker and CleanUp can
        // remove it.
        CreateOwnedDirectory(WorkRoot);
        // Characters invalid in file names become '_', and so do the dots of an id made only of
        // dots, so a project id can't escape WorkRoot or fail to create.
        string root = Path.Combine(WorkRoot, SafeFolderName(project.ProjectId));

        // The whole folder is recreated, so any edits from an earlier run of this project are
        // discarded.
        if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
        Directory.CreateDirectory(root);

        var startFiles = project.StartFilesFor(language).Select(f => PackageLayout.FullPath(packageDir, f)).ToList();

        // Keeps the same order as startFiles; RestoreFiles pairs the two lists by index.
        var work = new List<string>(startFiles.Count);
        foreach (string start in startFiles)
        {
            // Two start files with the same name get distinct destinations instead of one
            // overwriting the other.
            string dest = OpenFileCopy.UniqueDestination(root, Path.GetFileName(start), work);
            File.Copy(start, dest);
            work.Add(dest);
        }

        var copies = new List<FileCopy>();
        foreach (var r in project.Resources)
        {
            string src = PackageLayout.FullPath(packageDir, r.Path);
            // Resources without an install folder go beside the start files.
            string dir = r.InstallTo is { } installTo ? ResourceDir(installTo) : root;
            // A shared folder that already exists gets no marker, so CleanUp leaves it in place.
            CreateOwnedDirectory(dir);

            // Later resources avoid this one and each other, so names can't collide.
            List<string> taken =
            [
                ..copies.Select(r => r.Destination),
                ..work,
            ];
            // Source and destination are kept together so later steps know which package file each
            // copy came from.
            var copy = new FileCopy(src, OpenFileCopy.UniqueDestination(dir, Path.GetFileName(src), taken));

            // Overwrite any earlier copy, or a review refresh would keep working on the stale one.
            File.Copy(copy.Source, copy.Destination, overwrite: true);
            copies.Add(copy);
        }

        // Start files stay as package paths; they act as the untouched originals for RestoreFiles.
        return new PreparedProject(project.ProjectId, root, startFiles, work, copies);
    }

    /// <summary>Puts the saved start files back over the working copies, from
    /// <paramref name="fromIndex"/> on. The index lets a caller restore only part of the files.</summary>
    public static void RestoreFiles(PreparedProject prepared, int fromIndex = 0)
    {
        // Index i in StartFiles and WorkFiles is the same file, as built by Prepare; a fromIndex
        // at or past Count restores nothing.
        for (int i = fromIndex; i < prepared.WorkFiles.Count; i++)
            File.Copy(prepared.StartFiles[i], prepared.WorkFiles[i], overwrite: true);
    }

    /// <summary>Removes every folder this app created, and nothing else: a folder whose marker
    /// is missing is not the app's and it's left alone.</summary>
    public void CleanUp()
    {
        // Unmapped folders fall back to WorkRoot, so several entries can name the same path.
        var folders = Enum.GetValues<ResourceFolder>().Select(ResourceDir).Prepend(WorkRoot);

        // Only folders holding our marker are deleted.
        foreach (string dir in folders.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // Distinct above keeps the same folder from being deleted twice.
            if (File.Exists(Path.Combine(dir, MarkerFileName))) TryDeleteDirectory(dir);
            else if (Directory.Exists(dir)) AppLog.Write($"left {dir}: the app did not create it");
        }
    }

    private static void CreateOwnedDirectory(string dir)
    {
        // An existing folder may be the user's; the marker goes only into folders we create.
        if (Directory.Exists(dir)) return;

        Directory.CreateDirectory(dir);
        string marker = Path.Combine(dir, MarkerFileName);
        File.WriteAllText(marker, "Created by PRIVARIA Practice; the app deletes this folder when it cleans up.\n");
        // Hidden only on Windows; elsewhere the leading dot in the name already hides it.
        if (OperatingSystem.IsWindows()) File.SetAttributes(marker,
            File.GetAttributes(marker) | FileAttributes.Hidden);
    }

    /// <summary>
    /// Failures are logged rather than thrown, so one locked file doesn't stop cleanup of the other
    /// folders.
    /// </summary>
    public static void TryDeleteDirectory(string dir)
    {
        try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Write($"could not delete {dir}: {ex.Message}");
        }
    }

    internal static string SafeFolderName(string name)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // "." and ".." name WorkRoot itself and its parent, so an id of dots alone is replaced too.
        bool dots = name.All(c => c == '.');
        return new string(name.Select(c => dots || invalid.Contains(c) ? '_' : c).ToArray());
    }

    /// <summary>The current user's own folder for each shared resource folder.</summary>
    private static string DefaultUserFolder(ResourceFolder folder) => folder switch
    {
        ResourceFolder.Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        ResourceFolder.Pictures => Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
        ResourceFolder.Videos => Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
        ResourceFolder.Models3d => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "3D Objects"),
        _ => throw new ArgumentOutOfRangeException(nameof(folder), folder, null),
    };
}

/// <summary>A project as <see cref="WorkspacePreparer.Prepare"/> laid it out: the package's start files, the
/// working copies beside them (same order), and the resources copied into place.</summary>
public sealed record PreparedProject(
    string ProjectId,
    string WorkDir,
    IReadOnlyList<string> StartFiles,
    IReadOnlyList<string> WorkFiles,
    IReadOnlyList<FileCopy> Resources);
