using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Json.Schema;
using Privaria.Exam.Package.Diagnostics;

namespace Privaria.Exam.Package;

/// <summary>Reads an exam package from disk and validates its structure and content.</summary>
public static class ExamPackageLoader
{
    /// <summary>
    /// The compiled schema, parsed once and shared for the life of the process.
    /// </summary>
    private static readonly Lazy<JsonSchema> Schema = new(() =>
    {
        // The resource name is the namespace plus the file name, so renaming either breaks this
        // lookup. Lazy caches the exception too, so every later Load fails the same way.
        using var stream = typeof(ExamPackageLoader).Assembly.GetManifestResourceStream("Privaria.Exam.Package.exam.schema.json")
                           ?? throw new InvalidOperationException("exam.schema.json is not embedded.");
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        return JsonSchema.FromText(reader.ReadToEnd());
    });

    /// <summary>
    /// Serialization options, cached rather than built afresh for each document.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        // Keep non-ASCII text human-readable in exam.json instead of escaping it.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static ExamLoadResult Load(string packageDir)
    {
        var file = Path.Combine(packageDir, PackageLayout.ExamFile);
        if (!File.Exists(file)) return Fail(packageDir, "$", "exam.json not found in " + packageDir);

        JsonDocument document;
        try
        {
            // The document is parsed before it is bound to types so the schema sees the raw JSON.
            document = JsonDocument.Parse(File.ReadAllText(file, System.Text.Encoding.UTF8));
        }
        catch (JsonException ex)
        {
            return Fail(packageDir, "$", "invalid JSON: " + ex.Message);
        }

        // The document is disposed only after the package has been built from it.
        using (document)
        {
            var schemaErrors = SchemaErrors(document.RootElement);
            // Deserialisation and the content rules run only on a document of the right shape, and
            // the converters rely on that.
            if (schemaErrors.Count > 0) return new ExamLoadResult(packageDir, null, schemaErrors);

            ExamPackage package;
            try
            {
                package = document.RootElement.Deserialize<ExamPackage>(JsonOptions)
                          ?? throw new JsonException("exam.json is null");
            }
            catch (JsonException ex)
            {
                // The serializer's path has the same "$.projects[0]" form as the validator's
                // paths. When it gives none, the root is reported.
                return Fail(packageDir, ex.Path ?? "$", ex.Message);
            }

            // A package with content diagnostics is still returned alongside them.
            return new ExamLoadResult(packageDir, package,
                ExamPackageValidator.Validate(package, packageDir));
        }
    }

    /// <summary>
    /// Validates the raw document against the schema and reports every violation, not just
    /// the first - one validator run reports all of them, with an instance path for each.
    /// </summary>
    private static List<PackageDiagnostic> SchemaErrors(JsonElement root)
    {
        // List output gives one flat detail per schema location, each with its instance location,
        // so every error is collected.
        var results = Schema.Value.Evaluate(root, new EvaluationOptions { OutputFormat = OutputFormat.List });
        if (results.IsValid) return [];

        // Dedupe on the message and location, keeping a single entry.
        return (results.Details ?? [])
            .Where(d => d.Errors is { Count: > 0 })
            .SelectMany(d => d.Errors!.Values.Select(message => new PackageDiagnostic(
                DiagnosticKind.Structure, ToJsonPath(d.InstanceLocation.ToString()), message)))
            .Distinct()
            .ToList();
    }

    /// <summary>Converts a JSON Pointer ("/projects/0/tasks/1/checks/0/type") to a JSON path ("$.projects[0].tasks[1].checks[0].type").</summary>
    internal static string ToJsonPath(string pointer)
    {
        var result = new System.Text.StringBuilder("$");
        // RemoveEmptyEntries makes the root pointer "" yield just "$".
        foreach (var raw in pointer.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // RFC 6901: "~1" and "~0" are escaped forms of "/" and "~". Property names needing
            // "[", "]" or '"'-delimited forms are not supported here.
            var segment = raw.Replace("~1", "/").Replace("~0", "~");
            // An all-digit segment becomes an index, so "/projects/0" gives "[0]" and "title"
            // gives ".title".
            result.Append(int.TryParse(segment, out var index) ? $"[{index}]" : "." + segment);
        }
        return result.ToString();
    }

    /// <summary>
    /// Load-level failures never carry a package.
    /// </summary>
    private static ExamLoadResult Fail(string packageDir, string path, string message) =>
        new(packageDir, null, [new PackageDiagnostic(DiagnosticKind.Structure, path, message)]);
}
