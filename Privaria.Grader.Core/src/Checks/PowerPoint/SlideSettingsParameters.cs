using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Checks whether a slide is hidden from slideshow.
/// </summary>
public sealed record SlideHiddenParameters
{
    /// <summary>
    /// Target slide.
    /// </summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// Expected hidden state. Defaults to hidden.
    /// </summary>
    public bool Hidden { get; init; } = true;
}

/// <summary>
/// Checks slide footer visibility and optional visible footer text.
/// </summary>
public sealed record FooterSettingsParameters : TextMatchOptions, IValidatableParameters
{
    /// <summary>
    /// Optional visible footer text to match.
    /// </summary>
    public string? Text { get; init; }

    /// <summary>
    /// Whether the slide number footer must be visible.
    /// </summary>
    public bool SlideNumber { get; init; }

    /// <summary>
    /// Slides excluded from the check.
    /// </summary>
    public IReadOnlyList<SlideSelector> Exclude { get; init; } = [];

    /// <summary>
    /// Rejects settings that ask for neither footer text nor a visible slide number. It yields one
    /// message per problem and nothing when the settings are valid.
    /// </summary>
    public IEnumerable<string> Validate()
    {
        // An empty Text still counts as given, because only null is treated as absent here.
        if (Text is null && !SlideNumber)
            yield return "give text and/or slideNumber: true";
    }
}
