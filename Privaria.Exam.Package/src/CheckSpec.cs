/*
 * Holds one check as a checker type name plus a loose bag of parameters, and its converter moves
 * between that pair and a single flat JSON object. Reading parses the object, takes its "type"
 * member out and keeps the rest as the parameters. Writing builds a fresh object with "type"
 * first, followed by copies of the parameters.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Privaria.Exam.Package;

/// <summary>A required check on a task result. "type" selects a checker and the remaining members are its parameters.</summary>
[JsonConverter(typeof(CheckSpecConverter))]
public sealed class CheckSpec
{
    public CheckSpec(string type, JsonObject parameters)
    {
        Type = type;
        Parameters = parameters;
    }

    public string Type { get; }

    /// <summary>All members other than "type" are the check's parameters.</summary>
    public JsonObject Parameters { get; }
}

internal sealed class CheckSpecConverter : JsonConverter<CheckSpec>
{
    public override CheckSpec Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        var obj = JsonNode.Parse(ref reader) as JsonObject
                  ?? throw new System.Text.Json.JsonException("A check must be an object.");
        var type = obj["type"]?.GetValue<string>()
                   ?? throw new System.Text.Json.JsonException("A check needs a \"type\".");
        // Removing "type" keeps Parameters to the checker's own members only, as its summary
        // requires.
        obj.Remove("type");
        return new CheckSpec(type, obj);
    }

    public override void Write(System.Text.Json.Utf8JsonWriter writer, CheckSpec value, System.Text.Json.JsonSerializerOptions options)
    {
        var obj = new JsonObject { ["type"] = value.Type };
        // Each node is cloned because a JsonNode can belong to only one parent, and attaching the
        // stored node to the new object would throw.
        foreach (var (key, node) in value.Parameters) obj[key] = node?.DeepClone();
        obj.WriteTo(writer, options);
    }
}
