/*
 * Defines JSON-bindable selectors that pick slides in a presentation and shapes on a slide, where
 * every condition that is set must hold. A slide selector tests each slide in order; Find returns
 * the first match and Resolve throws CheckFailedException with the selector's own description when
 * nothing matches. A shape selector filters a shape sequence, then optionally keeps only the Nth
 * survivor. Text conditions share one case-insensitive option set. Describe builds the
 * human-readable wording that ToString and failure messages reuse.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Picks slides — a one-based <c>Index</c> (negative = from the end; -1 is last),
/// or a text / title / layout match.
/// </summary>
[JsonConverter(typeof(SlideSelectorConverter))]
public sealed record SlideSelector
{
    /// <summary>Loose means case-insensitive.</summary>
    internal static readonly TextMatchOptions Loose = new() { IgnoreCase = true };

    public int? Index { get; init; }
    public string? TextContains { get; init; }
    public string? Title { get; init; }
    public string? Layout { get; init; }

    /// <summary>
    /// An Index of 0 counts as empty, like null, so a selector holding only Index 0 is treated as
    /// having no condition.
    /// </summary>
    internal bool IsEmpty => Index is null or 0 && TextContains is null && Title is null && Layout is null;

    internal PptSlide? Find(PresentationView presentation) => presentation.Slides.FirstOrDefault(Matches);

    internal bool Matches(PptSlide slide)
    {
        int count = slide.Presentation.Slides.Count;
        // Negative indexes count from the end: with 5 slides, -1 maps to 5+1-1 = 5 and -2 maps to
        // 4; positive values are compared unchanged.
        if (Index is { } index && slide.Index != (index < 0 ? count + 1 + index : index))
        { return false; }
        if (TextContains is not null && !TextMatcher.Contains(slide.Text, TextContains, Loose))
        { return false; }
        if (Title is not null && !TextMatcher.Matches(Title, slide.Title, Loose))
        { return false; }
        // When a layout is required, a slide that has no layout fails instead of being skipped.
        if (Layout is not null
            && (slide.Layout is not { } layout || !TextMatcher.Matches(Layout, layout.Name, Loose)))
        { return false; }
        return true;
    }

    /// <summary>
    /// Returns the first matching slide in presentation order, so later matches are never reached.
    /// </summary>
    internal PptSlide Resolve(PresentationView presentation)
        => Find(presentation) ?? throw new CheckFailedException($"Không tìm thấy {Describe()}.");

    public string Describe()
    {
        var parts = new List<string>();
        if (Index is { } index)
        { parts.Add(index < 0 ? (index == -1 ? "slide cuối" : $"slide thứ {-index} từ cuối") : $"slide {index}"); }
        if (Title is not null)
        { parts.Add($"có tiêu đề \"{Title}\""); }
        if (TextContains is not null)
        { parts.Add($"có chữ \"{TextContains}\""); }
        if (Layout is not null)
        { parts.Add($"dùng bố cục \"{Layout}\""); }
        // The "slide " prefix is added only when there is no Index, because the Index part already
        // starts with the word for slide.
        return parts.Count == 0 ? "slide" : (Index is null ? "slide " : "") + string.Join(", ", parts);
    }

    public override string ToString() => Describe();
}

/// <summary>Selects shapes on a slide. Every condition present must hold. Needs at least one condition.</summary>
public sealed record ShapeSelector : IValidatableParameters
{
    public ShapeKind? Kind { get; init; }
    public string? Text { get; init; }
    public string? TextContains { get; init; }
    public string? Geometry { get; init; }
    public string? AltText { get; init; }
    /// <summary>A placeholder type or index: "title", "body", or "1".</summary>
    public string? Placeholder { get; init; }
    public string? Image { get; init; }
    public string? ImageHash { get; init; }
    public IReadOnlyList<double>? Near { get; init; }
    /// <summary>Which of the matching shapes, 1-based.</summary>
    public int? Nth { get; init; }

    public IEnumerable<string> Validate()
    {
        // Nth is left out of this check, so a selector holding only Nth is still reported as
        // having no condition.
        if (Kind is null && Text is null && TextContains is null && Geometry is null && AltText is null
            && Placeholder is null && Image is null && ImageHash is null && Near is null)
        { yield return "a shape selector needs at least one condition (kind, text, textContains, geometry, altText, placeholder, image, imageHash, near)"; }
        if (Near is not null && Near.Count != 2)
        { yield return "near must be [x, y] in inches"; }
        if (Nth is < 1)
        { yield return "nth starts at 1"; }
    }

    internal IReadOnlyList<PptShape> Select(IEnumerable<PptShape> shapes, Func<string, string> resourceHash)
    {
        // Image takes precedence over ImageHash: the resource is hashed through the supplied
        // callback. A literal hash is trimmed and lowercased before the exact comparison below.
        string? expectedHash = Image is not null ? resourceHash(Image) : ImageHash?.Trim().ToLowerInvariant();
        List<PptShape> selected = shapes.Where(shape =>
        {
            // Without a Kind, group shapes are always excluded. With a Kind, only shapes of
            // exactly that kind pass.
            if (Kind is { } kind ? shape.Kind != kind : shape.Kind == ShapeKind.Group)
            { return false; }
            if (Text is not null && !TextMatcher.Matches(Text, shape.Text, SlideSelector.Loose))
            { return false; }
            if (TextContains is not null && !TextMatcher.Contains(shape.Text, TextContains, SlideSelector.Loose))
            { return false; }
            if (Geometry is not null && !string.Equals(Geometry, shape.Geometry, StringComparison.OrdinalIgnoreCase))
            { return false; }
            if (AltText is not null && !TextMatcher.Matches(AltText, shape.AltText, SlideSelector.Loose))
            { return false; }
            if (Placeholder is not null && !MatchesPlaceholder(shape))
            { return false; }
            // A shape with no image part fails whenever any hash is expected.
            if (expectedHash is not null
                && (shape.ImagePart is not { } image || shape.Presentation.Hash(image) != expectedHash))
            { return false; }
            // Near is the last test, so its result decides the shape. The [x, y] inches become a
            // zero-size rectangle in EMU that must lie within the shape's bounds, and a shape
            // without bounds fails.
            if (Near is not null)
            {
                return shape.Bounds is { } box
                    && box.Contains(new Rect(Units.InchesToEmu(Near[0]), Units.InchesToEmu(Near[1]), 0, 0), 0);
            }
            return true;
        }).ToList();
        if (Nth is not { } n)
        { return selected; }
        // Nth is one-based over the filtered list: with 3 matches, n = 2 returns only the second,
        // and n = 4 returns an empty list rather than throwing.
        return n <= selected.Count ? [selected[n - 1]] : [];
    }

    private bool MatchesPlaceholder(PptShape shape)
    {
        if (!shape.IsPlaceholder)
        { return false; }
        // Digits-only values are compared with the placeholder index, so "1" never matches by type
        // name; other values match the type case-insensitively after canonicalising both sides, so
        // "title" finds "ctrTitle" and "body" finds an untyped content placeholder.
        if (!uint.TryParse(Placeholder, out uint index))
        {
            return string.Equals(PresentationView.CanonicalPlaceholder(Placeholder),
                PresentationView.CanonicalPlaceholder(shape.PlaceholderType), StringComparison.OrdinalIgnoreCase);
        }
        return shape.PlaceholderIdx == index;
    }

    public string Describe()
    {
        var parts = new List<string>();
        if (Kind is { } kind)
        { parts.Add(JsonSerializer.Serialize(Kind).Trim('"')); }
        if (Text is not null)
        { parts.Add($"chữ \"{Text}\""); }
        if (TextContains is not null)
        { parts.Add($"có chữ \"{TextContains}\""); }
        if (Geometry is not null)
        { parts.Add($"dạng {Geometry}"); }
        if (AltText is not null)
        { parts.Add($"alt text \"{AltText}\""); }
        if (Placeholder is not null)
        { parts.Add($"placeholder {Placeholder}"); }
        if (Image is not null)
        { parts.Add($"ảnh {Image}"); }
        if (ImageHash is not null)
        { parts.Add("ảnh theo mã băm"); }
        // Near appears only when it has exactly two values, each followed by an inch mark.
        if (Near is { Count: 2 })
        { parts.Add($"tại ({Near[0]}\", {Near[1]}\")"); }
        // The Nth suffix is appended after all condition parts. With no conditions, only the
        // leading word and the optional suffix remain.
        return "hình " + string.Join(", ", parts) + (Nth is { } nth ? $" (thứ {nth})" : "");
    }

    public override string ToString() => Describe();
}
