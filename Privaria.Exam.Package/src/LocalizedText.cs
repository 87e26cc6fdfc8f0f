/*
 * Keeps exam text as a read-only map from language code to string. Its converter reads and writes
 * that map directly as a plain JSON object, with no wrapper.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Exam.Package;

/// <summary>
/// Exam text keyed by UI culture, for example { "en": "Open ...", "zh-TW": "開啟 ..." }.
/// Serialised as a plain object of language codes to text.
/// </summary>
[JsonConverter(typeof(LocalizedTextConverter))]
public sealed class LocalizedText
{
    public LocalizedText(IReadOnlyDictionary<string, string> values) => Values = values;

    public IReadOnlyDictionary<string, string> Values { get; }
    public IEnumerable<string> Languages => Values.Keys;
    /// <summary>
    /// Has is false for a language that is present but empty or whitespace-only, so the validator
    /// treats such text as missing. Get returns the stored value as it is, or null if absent.
    /// </summary>
    public bool Has(string language) => Values.TryGetValue(language, out var v) && !string.IsNullOrWhiteSpace(v);
    public string? Get(string language) => Values.GetValueOrDefault(language);

    public override string ToString() => string.Join(" | ", Values.Select(kv => kv.Key + ": " + kv.Value));
}

internal sealed class LocalizedTextConverter : JsonConverter<LocalizedText>
{
    /// <summary>
    /// A JSON null literal makes the dictionary deserialise to null, which is turned into a
    /// JsonException here.
    /// </summary>
    public override LocalizedText Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        new(JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options)
            ?? throw new JsonException("Expected an object of language codes to text."));

    public override void Write(Utf8JsonWriter writer, LocalizedText value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.Values, options);
}
