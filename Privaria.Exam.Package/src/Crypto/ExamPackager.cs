using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Privaria.Exam.Package.Crypto;

/// <summary>
/// Turns a package folder into what the Exam Center serves: the encrypted package and its manifest,
/// which carries the content key and the score of every task.
/// </summary>
public static class ExamPackager
{
    public const int ManifestFormatVersion = 1;
    public const string PackageExtension = ".mospkg";

    /// <summary>
    /// Validates <paramref name="packageDir"/>, zips exam.json and the student files, encrypts the zip with a
    /// fresh key and writes "&lt;examId&gt;-v&lt;version&gt;.mospkg" and "&lt;examId&gt;-v&lt;version&gt;.manifest.json"
    /// into <paramref name="outputDir"/>. A package with any diagnostic is refused with an
    /// <see cref="InvalidDataException"/> that lists them.
    /// </summary>
    /// <param name="version">The published version of the paper, as the API numbers it.</param>
    /// <param name="officeVersion">The Office version the paper was written for.</param>
    public static PackResult Pack(string packageDir, string outputDir, int version, string officeVersion)
    {
        var load = ExamPackageLoader.Load(packageDir);
        if (!load.IsValid)
            throw new InvalidDataException("the package is not valid:" + Environment.NewLine
                                           + string.Join(Environment.NewLine, load.Diagnostics));
        var package = load.Package!;
        var allocation = ScoreAllocator.Allocate(package);

        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var file in Directory.EnumerateFiles(packageDir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
            {
                var relative = Path.GetRelativePath(packageDir, file).Replace(Path.DirectorySeparatorChar, '/');
                // exam.json goes in although it is no student file: the program grades with its checks.
                if (relative == PackageLayout.ExamFile || PackageLayout.IsStudentFile(relative))
                    archive.CreateEntryFromFile(file, relative, CompressionLevel.Optimal);
            }
        }

        Directory.CreateDirectory(outputDir);
        var baseName = $"{package.ExamId}-v{version}";
        var packagePath = Path.Combine(outputDir, baseName + PackageExtension);
        var key = RandomNumberGenerator.GetBytes(PackageCipher.KeySize);
        zip.Position = 0;
        using (var output = File.Create(packagePath))
            PackageCipher.Encrypt(zip, output, key);

        string sha256;
        using (var written = File.OpenRead(packagePath))
            sha256 = Convert.ToHexStringLower(SHA256.HashData(written));

        var manifest = new ExamManifest(
            ManifestFormatVersion,
            package.ExamId,
            version,
            JsonSerializer.Serialize(package.App).Trim('"'),
            officeVersion,
            package.Languages,
            package.DurationMinutes,
            package.PracticeDurationMinutes,
            package.PassScore,
            ExamPackage.MaxScore,
            PackageCipher.Name,
            Convert.ToBase64String(key),
            new ManifestPackage(Path.GetFileName(packagePath), new FileInfo(packagePath).Length, sha256),
            package.AllTasks()
                .Select(pt => new ManifestTask(pt.Project.ProjectId, pt.Task.TaskId,
                    allocation.Scores[new TaskRef(pt.Project.ProjectId, pt.Task.TaskId)], pt.Task.Skill ?? ""))
                .ToList());

        var manifestPath = Path.Combine(outputDir, baseName + ".manifest.json");
        File.WriteAllText(manifestPath, JsonSerializer.Serialize(manifest, ExamPackageLoader.JsonOptions));
        return new PackResult(packagePath, manifestPath, manifest);
    }
}
