using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Exam.Package;

/// <summary>
/// A list of relative paths, which exam.json allows single file fields to be either one
/// string or a list of strings - a task that needs several documents open at once lists
/// more than one start file. Serialised back as a string when there is exactly one.
/// </summary>
[JsonConverter(typeof(FileListJsonConverter))]
public sealed class FileList : IReadOnlyList<string>
{
    private readonly IReadOnlyList<string> _paths;
    /// <summary>
    /// The given list is wrapped, not copied, so changing it afterwards changes this FileList.
    /// </summary>
    public FileList(IReadOnlyList<string> paths) => _paths = paths;

    public string this[int index] => _paths[index];
    public int Count => _paths.Count;
    public IEnumerator<string> GetEnumerator() => _paths.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// A string token gives a one-item list. Any other token is read as a string array, and an
    /// empty array gives an empty list.
    /// </summary>
    internal static FileList Read(ref Utf8JsonReader reader, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.String
            ? new FileList(new[] { reader.GetString()! })
            : new FileList(JsonSerializer.Deserialize<string[]>(ref reader, options)
                           ?? throw new JsonException("Expected a file path or a list of file paths."));

    internal static void Write(Utf8JsonWriter writer, FileList value, JsonSerializerOptions options)
    {
        // Exactly one path is written as a bare string, so ["a.docx"] comes back as "a.docx". Zero
        // or several stay an array.
        if (value.Count == 1) writer.WriteStringValue(value[0]);
        else JsonSerializer.Serialize(writer, value.ToArray(), options);
    }
}

internal sealed class FileListJsonConverter : JsonConverter<FileList>
{
    public override FileList Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        FileList.Read(ref reader, options);
    public override void Write(Utf8JsonWriter writer, FileList value, JsonSerializerOptions options) =>
        FileList.Write(writer, value, options);
}
