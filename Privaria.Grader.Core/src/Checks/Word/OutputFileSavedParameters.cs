using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Check OutputFileSaved.
/// </summary>
public sealed record OutputFileSavedParameters : IValidatableParameters
{
    /// <summary>
    /// The file name, including extension (e.g. "output.txt").
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The format of the file.
    /// </summary>
    public required OutputFormat Format { get; init; }

    /// <summary>
    /// Substring that must be contained in the output file.
    /// </summary>
    public string? Contains { get; init; }

    /// <summary>
    /// Lazily yields one message per problem; none means valid.
    /// </summary>
    public IEnumerable<string> Validate()
    {
        // Both slashes are added since the platform's invalid-character list lacks the backslash
        // on Unix.
        if (string.IsNullOrWhiteSpace(Name) ||
            Name.IndexOfAny(Path.GetInvalidFileNameChars().Concat(['/', '\\']).ToArray()) >= 0)
            yield return $"name '{Name}' is not a file name";

        // Other formats accept Contains.
        if (Contains is not null &&
            (Format is OutputFormat.Pdf or OutputFormat.Xps or OutputFormat.Rtf))
            yield return "contains is only supported for txt and Word formats";
    }
}
