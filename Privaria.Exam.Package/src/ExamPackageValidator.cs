/*
 * Applies the package rules that run after the schema pass, and collects every finding as a
 * Content diagnostic in one list rather than stopping at the first. Local functions close over
 * that list, the package's languages and the package directory. Projects are walked in order:
 * duplicate project ids first, then each project's texts, start files, per-language start files,
 * resources, duplicate task ids and tasks. Score allocation runs last. Each diagnostic carries a
 * JSON path such as "$.projects[1].tasks[0].prompt".
 */
using Privaria.Exam.Package.Diagnostics;

namespace Privaria.Exam.Package;

/// <summary>
/// Content rules applied after deserialisation. The schema already enforces the shape of the
/// document; this enforces the rules that need the whole document or the package directory -
/// ids being unique, languages being known, files existing and the scores adding up.
/// </summary>
internal static class ExamPackageValidator
{
    public static List<PackageDiagnostic> Validate(ExamPackage package, string packageDir)
    {
        var diagnostics = new List<PackageDiagnostic>();
        // Every local function reports through this closure, so diagnostics appear in the order
        // the walk visits the document.
        void Content(string path, string message) => diagnostics.Add(new PackageDiagnostic(DiagnosticKind.Content, path, message));

        var languages = package.Languages;

        // Task ids are checked once per project by the loop below.
        foreach (var (path, projectId) in Duplicates(package.Projects.Select((p, i) => ($"$.projects[{i}].projectId", p.ProjectId))))
            Content(path, $"duplicate projectId '{projectId}'");

        for (var pi = 0; pi < package.Projects.Count; pi++)
        {
            var project = package.Projects[pi];
            var p = $"$.projects[{pi}]";

            CheckText(project.Title, p + ".title");
            CheckText(project.Intro, p + ".intro", false);
            CheckFiles(project.StartFile, p + ".startFile");

            // A null map counts as empty. A key outside languages is reported, but its files are
            // still checked.
            foreach (var (language, files) in project.StartFileByLanguage ?? new Dictionary<string, FileList>())
            {
                if (!languages.Contains(language)) Content(p + ".startFileByLanguage." + language, "language '" + language + "' is not in languages");
                CheckFiles(files, p + ".startFileByLanguage." + language);
            }

            for (var ri = 0; ri < project.Resources.Count; ri++)
                CheckFile(project.Resources[ri].Path, $"{p}.resources[{ri}].path");

            // Only the later copies are reported. With task ids "a", "b", "a", only
            // $.projects[0].tasks[2].taskId gets a diagnostic.
            foreach (var (path, taskId) in Duplicates(project.Tasks.Select((t, i) => ($"{p}.tasks[{i}].taskId", t.TaskId))))
                Content(path, $"duplicate taskId '{taskId}' in project '{project.ProjectId}'");

            for (var ti = 0; ti < project.Tasks.Count; ti++)
            {
                var task = project.Tasks[ti];
                var t = $"{p}.tasks[{ti}]";
                CheckText(task.Prompt, t + ".prompt");
                CheckText(task.Hint, t + ".hint", false);
                if (task.Checks.Count == 0) Content(t + ".checks", "a task needs at least one check");
            }
        }

        // Allocation runs even after earlier errors, and a failure is reported once against the
        // whole projects array.
        var allocation = ScoreAllocator.Allocate(package);
        if (!allocation.Succeeded) Content("$.projects", allocation.Error!);

        return diagnostics;

        // A start file is a single path, or a list of paths for a task that needs several
        // open at once.
        void CheckFiles(FileList files, string path)
        {
            for (var i = 0; i < files.Count; i++)
            {
                // A single file is reported at the field path itself, for example
                // "$.projects[0].startFile". With two files the paths are
                // "$.projects[0].startFile[0]" and "...[1]".
                var filePath = files.Count == 1 ? path : $"{path}[{i}]";
                // The extension test runs only on files that passed CheckFile, so a bad path
                // yields one diagnostic, not two.
                if (!CheckFile(files[i], filePath)) continue;

                // The extension is lower-cased so that "Report.XLSX" matches ".xlsx".
                var extension = Path.GetExtension(files[i]).ToLowerInvariant();
                if (!StartFileExtensions[package.App].Contains(extension))
                    Content(filePath, $"'{files[i]}' is not a {package.App} file ({string.Join(", ", StartFileExtensions[package.App])})");
            }
        }

        void CheckText(LocalizedText? text, string path, bool required = true)
        {
            // Unknown language keys are reported even for optional texts. Missing languages are
            // reported only when the text is required, and Has counts blank text as missing.
            if (text is null) return;
            foreach (var language in text.Languages.Where(l => !languages.Contains(l)))
                Content(path + "." + language, $"language '{language}' is not in languages [{string.Join(", ", languages)}]");
            if (required)
                foreach (var language in languages.Where(l => !text.Has(l)))
                    Content(path + "." + language, "missing text for language '" + language + "'");
        }

        bool CheckFile(string relativePath, string path)
        {
            // The path's form is tested before the file system is touched, and the first failure
            // returns false, so an unsafe path is never resolved against packageDir.
            if (!PackageLayout.IsSafeRelativePath(relativePath))
            {
                Content(path, "'" + relativePath + "' must be a relative path inside the package using '/' separators");
                return false;
            }
            if (!PackageLayout.IsStudentFile(relativePath))
            {
                Content(path, "'" + relativePath + "' is an authoring file that is never given to students");
                return false;
            }
            if (!File.Exists(PackageLayout.FullPath(packageDir, relativePath)))
            {
                Content(path, "file '" + relativePath + "' not found");
                return false;
            }
            return true;
        }
    }

    /// <summary>Items whose value occurs more than once, yielding every occurrence after the first.</summary>
    private static IEnumerable<(string Path, string Value)> Duplicates(IEnumerable<(string Path, string Value)> items)
    {
        // Ordinal comparison treats "Task1" and "task1" as different ids.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // ToList runs the query once. The filter changes seen as it goes, so enumerating a lazy
        // query a second time would report every item as a duplicate.
        return items.Where(item => !seen.Add(item.Value)).ToList();
    }

    private static readonly Dictionary<ExamApp, string[]> StartFileExtensions = new()
    {
        [ExamApp.Word] = [".docx", ".docm"],
        [ExamApp.Excel] = [".xlsx", ".xlsm"],
        [ExamApp.PowerPoint] = [".pptx", ".pptm"]
    };
}
