using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Live;

/// <summary>
/// Evidence that the student's client actually produced what's on disk. The .docx / .pptx say
/// what Word <em>would</em> display; this says what it <em>did</em>.
/// </summary>
public sealed record LiveSnapshot
{
    /// <summary>
    /// Web defaults mean camelCase names on disk ("capturedAt") and case-insensitive property
    /// matching when reading.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        // Name/Label carry the student's own text ("2024 年").
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// PathFor drops the document's extension, so "task1.docx" maps to "task1.live.json"; a .docx
    /// and a .pptx with one base name in one folder share an evidence file.
    /// </summary>
    public const string FileSuffix = ".live.json";

    /// <summary>
    /// Sibling path next to the document, so evidence can be picked up by convention.
    /// </summary>
    public static string PathFor(string documentPath) =>
        Path.Combine(
            Path.GetDirectoryName(documentPath) ?? "",
            Path.GetFileNameWithoutExtension(documentPath) + FileSuffix);

    /// <summary>
    /// A file holding the JSON literal null deserializes to null and is rejected here; a
    /// zero-length file already throws inside Deserialize.
    /// </summary>
    public static LiveSnapshot Load(string path) =>
        JsonSerializer.Deserialize<LiveSnapshot>(File.ReadAllText(path), JsonOptions)
            ?? throw new JsonException($"{path} is empty");

    public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));

    public required DateTimeOffset CapturedAt { get; init; }

    /// <summary>
    /// <c>Word.Application.Version</c>. Layout isn't identical across builds, so a check
    /// comparing <c>.live.json</c> figures must run under the same version.
    /// </summary>
    public string? OfficeVersion { get; init; }

    public WordLiveState? Word { get; init; }
    public PowerPointLiveState? PowerPoint { get; init; }
}

public sealed record PowerPointLiveState
{
    /// <summary>The presentation's print settings as reported by the live client.</summary>
    public required PowerPointPrintSettings Print { get; init; }
}

public sealed record PowerPointPrintSettings
{
    /// <summary>Number of copies of the print job.</summary>
    public required int Copies { get; init; }

    public required bool Collate { get; init; }

    /// <summary>The print output as the live collector names it: "slides", "notesPages", "outline", "sixSlideHandouts", ….</summary>
    public required string OutputType { get; init; }
}
