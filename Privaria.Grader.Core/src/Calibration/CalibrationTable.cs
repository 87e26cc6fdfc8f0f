/*
 * Reads, caches and writes named calibration tables for each exam app. Load finds the embedded
 * JSON resource at Calibration/{app folder}/{name}.json and parses it with the shared options. It
 * rejects a table whose declared app or name differs from the request and caches the result per
 * (app, name) pair. Get looks up one entry and deserialises its fingerprint to the type the caller
 * names.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Calibration;

public sealed record CalibrationTable
{
    public static JsonSerializerOptions JsonOptions { get; } = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        RespectNullableAnnotations = true,
    };
    public required string Name { get; init; }
    public required ExamApp App { get; init; }
    public string? OfficeVersion { get; init; }
    public DateTimeOffset? GeneratedAt { get; init; }
    public string? Source { get; init; }
    public required IReadOnlyList<CalibrationEntry> Entries { get; init; }
    /// <summary>
    /// Keys are compared ordinally and the first match wins if keys repeat; returns null both for
    /// an absent key and for an entry whose fingerprint is null.
    /// </summary>
    public JsonNode? Find(string key) => Entries.FirstOrDefault(e => e.Key == key)?.Fingerprint;
    public T Get<T>(string key)
    {
        // Because Find merges both null cases, a present entry with a null fingerprint also raises
        // KeyNotFoundException here.
        var node = Find(key) ?? throw new KeyNotFoundException($"calibration table {App}/{Name} has no entry '{key}'");
        return node.Deserialize<T>(JsonOptions) ?? throw new JsonException($"calibration entry {App}/{Name}/{key} is null");
    }
    /// <summary>
    /// A failing load throws out of the factory and caches nothing, so the next call retries; under
    /// contention the factory may run twice but only one table is kept.
    /// </summary>
    public static CalibrationTable Load(ExamApp app, string name) => Embedded.GetOrAdd((app, name), key =>
    {
        var resource = $"{ResourcePrefix}{AppFolder(key.app)}/{key.name}.json";
        var assembly = typeof(CalibrationTable).Assembly;
        // Separators are normalised before comparing, so a resource named with backslashes still
        // matches.
        var fullName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/') == resource)
            ?? throw new FileNotFoundException($"calibration table {resource} is not embedded in {assembly.GetName().Name}");
        using var stream = assembly.GetManifestResourceStream(fullName)!;
        var table = Parse(stream);
        if (table.App != key.app || table.Name != key.name)
        {
            throw new InvalidDataException($"{resource} declares {table.App}/{table.Name}");
        }
        return table;
    });
    public static IEnumerable<string> Available(ExamApp app)
    {
        var prefix = ResourcePrefix + AppFolder(app) + "/";
        return typeof(CalibrationTable).Assembly.GetManifestResourceNames()
            .Select(n => n.Replace('\\', '/')).Where(n => n.StartsWith(prefix, StringComparison.Ordinal)
                                                          && n.EndsWith(".json", StringComparison.Ordinal))
            .Select(n => n[prefix.Length..^".json".Length]).Order(StringComparer.Ordinal);
    }
    public static CalibrationTable Parse(Stream json) => JsonSerializer.Deserialize<CalibrationTable>(json, JsonOptions)
        ?? throw new JsonException("calibration table is null");
    public void Save(string path)
    {
        // GetFullPath gives a bare file name a directory part, so GetDirectoryName does not return
        // null or empty.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions) + Environment.NewLine);
    }
    /// <summary>
    /// Uses the table's own serialiser options and strips any quotes, so the folder name follows
    /// the same serialised form as App.
    /// </summary>
    public static string AppFolder(ExamApp app) => JsonSerializer.Serialize(app, JsonOptions).Trim('"');
    private const string ResourcePrefix = "Calibration/";
    private static readonly ConcurrentDictionary<(ExamApp app, string name), CalibrationTable> Embedded = new();
}
