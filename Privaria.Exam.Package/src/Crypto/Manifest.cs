using System.Text.Json.Serialization;

namespace Privaria.Exam.Package.Crypto;

/// <summary>
/// The exam package manifest.
/// </summary>
public sealed record ExamManifest(
    int FormatVersion,
    string ExamId,
    int Version,
    string App,
    string OfficeVersion,
    IReadOnlyList<string> Languages,
    int DurationMinutes,
    int? PracticeDurationMinutes,
    int PassScore,
    int MaxScore,
    string Cipher,
    string ContentKey,
    ManifestPackage Package,
    IReadOnlyList<ManifestTask> Tasks
);

/// <summary>
/// The file name, size and sha256 of the encrypted package content.
/// </summary>
public sealed record ManifestPackage(
    string File,
    long Size,
    string Sha256
);

/// <summary>
/// The summary for one exam task.
/// </summary>
public sealed record ManifestTask(
    string ProjectId,
    string TaskId,
    int Score,
    string Skill
);
