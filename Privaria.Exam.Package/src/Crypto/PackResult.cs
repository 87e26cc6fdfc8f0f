namespace Privaria.Exam.Package.Crypto;

/// <summary>
/// The outcome of a successful <see cref="ExamPackager.Pack" />.
/// </summary>
/// <param name="PackagePath">Path of the written package archive.</param>
/// <param name="ManifestPath">Path of the written manifest file.</param>
/// <param name="Manifest">The manifest that was written alongside the package.</param>
public sealed record PackResult(
    string PackagePath,
    string ManifestPath,
    ExamManifest Manifest
);
