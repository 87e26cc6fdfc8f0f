using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Identity of one quick-style set: its gallery name.</summary>
public sealed record StyleSetAppliedParameters
{
    public required string Name { get; init; }
}

internal sealed record TextEffectFingerprint(string Name,
    IReadOnlyDictionary<string, string> Effects);

/// <summary>Parameters of the text-effect check: the shape is given by Text or by Paragraph, and GalleryItem names the gallery set (1 to 15).</summary>
public sealed record TextEffectMatchesParameters : IValidatableParameters
{
    public string? Text { get; init; }
    public ParagraphLocator? Paragraph { get; init; }
    public required int GalleryItem { get; init; }

    /// <summary>
    /// Reports every problem, not just the first; an empty result means valid. Text and Paragraph
    /// may both be set, and Paragraph's own checks run only when it is present.
    /// </summary>
    public IEnumerable<string> Validate() =>
        (Text is null && Paragraph is null ? new[] { "give text or paragraph" } : [])
        .Concat(Paragraph?.Validate("paragraph") ?? [])
        .Concat(GalleryItem is < 1 or > 15 ? new[] { "galleryItem is 1 to 15" } : []);
}
