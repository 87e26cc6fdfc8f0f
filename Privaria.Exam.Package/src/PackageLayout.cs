namespace Privaria.Exam.Package;

/// <summary>The path rules of a package folder: what is a safe relative path and what a student receives.</summary>
public static class PackageLayout
{
    /// <summary>The paper itself. It holds the checks, so it is never given to students.</summary>
    public const string ExamFile = "exam.json";

    /// <summary>A non-empty relative path with '/' separators that stays inside the package.</summary>
    public static bool IsSafeRelativePath(string path) =>
        !string.IsNullOrEmpty(path)
        && !path.Contains('\\') && !path.Contains(':') && !path.StartsWith('/')
        && path.Split('/').All(segment => segment is not ("" or "." or ".."));

    /// <summary>False for an authoring file, which stays with the package author.</summary>
    public static bool IsStudentFile(string relativePath) =>
        !string.Equals(relativePath, ExamFile, StringComparison.OrdinalIgnoreCase);

    /// <summary>The absolute path of a package-relative path.</summary>
    public static string FullPath(string packageDir, string relativePath) =>
        Path.GetFullPath(Path.Combine(packageDir, relativePath.Replace('/', Path.DirectorySeparatorChar)));
}
