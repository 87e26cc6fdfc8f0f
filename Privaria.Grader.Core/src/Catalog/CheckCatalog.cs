using System.Reflection;
using System.Text.Json;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Catalog;
/// <summary>
/// The static check catalog for one exam app: one entry per stable check id,
/// read from an embedded JSON resource. This class is only the typed,
/// embedded table.
/// </summary>
public sealed record CheckCatalog
{
    /// <summary>
    /// Web defaults read camelCase names case-insensitively. An unknown property or a null in a
    /// non-nullable member makes loading throw instead of being silently ignored.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(
        JsonSerializerDefaults.Web)
    {
        RespectNullableAnnotations = true,
        UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
    };
    public required ExamApp App { get; init; }
    public required string Source { get; init; }
    public required IReadOnlyList<CatalogEntry> Checks { get; init; }
    /// <summary>Loads the embedded catalog for <paramref name="app"/>.</summary>
    /// <exception cref="FileNotFoundException">the app has no embedded catalog</exception>
    /// <exception cref="JsonException">the catalog is malformed</exception>
    /// <exception cref="InvalidDataException">the catalog declares another app</exception>
    public static CheckCatalog Load(ExamApp app)
    {
        // The resource name is the enum name in lower case, so renaming an ExamApp member also
        // renames the file it needs.
        var appName = app.ToString().ToLowerInvariant();
        var name = $"Catalog/check-catalog.{appName}.json";
        using var stream = typeof(CheckCatalog).Assembly.GetManifestResourceStream(name)
                           ?? throw new FileNotFoundException(name + " is not embedded");
        var catalog = JsonSerializer.Deserialize<CheckCatalog>(stream, JsonOptions)
                      ?? throw new JsonException(name + " is empty");
        // Catches a catalog embedded under the wrong app's file name.
        if (catalog.App != app)
        {
            throw new InvalidDataException($"{name} declares app {catalog.App}");
        }
        return catalog;
    }
}
