using System.IO;
using System.Text.Json;

namespace Privaria.App.Services;

/// <summary>The settings shipped beside the program in appsettings.json.</summary>
public sealed class AppSettings
{
    /// <summary>The Exam Center's address; the update feed lives under it too.</summary>
    public required string ApiBaseUrl { get; init; }

    public static AppSettings Load(string path) =>
        JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))
        ?? throw new InvalidDataException($"{path}: no settings");
}
