using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace Privaria.App.Api;

/// <summary>The JSON settings that match the API: camelCase names, required constructor
/// parameters and nullable annotations enforced, nulls omitted from requests.</summary>
public static class ApiJson
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the flags below make missing
    /// required or non-null values fail to deserialize rather than arrive as null.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,

        // Non-ASCII text stays readable instead of being escaped as \uXXXX.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
