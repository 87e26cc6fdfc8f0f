/*
 * Declares the three implementation states a catalogue check can be in, written to and read from
 * JSON as lowercase strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Catalog;

/// <summary>Implementation state of a catalogue check.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<CatalogStatus>))]
public enum CatalogStatus
{
    [JsonStringEnumMemberName("planned")] Planned,
    [JsonStringEnumMemberName("implemented")] Implemented,
    [JsonStringEnumMemberName("deferred")] Deferred,
}
