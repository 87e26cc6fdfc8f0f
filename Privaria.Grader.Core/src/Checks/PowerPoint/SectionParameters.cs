namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Checks PowerPoint section structure.
/// </summary>
public sealed record SectionContainsSlidesParameters
{
    /// <summary>
    /// Exact section name. Do not include the section number prefix shown in PowerPoint, such as "1 ".
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Slides that must belong to this section.
    /// </summary>
    public required IReadOnlyList<SlideSelector> Slides { get; init; }
}

/// <summary>
/// Checks PowerPoint section structure.
/// </summary>
public sealed record SectionsEqualParameters
{
    /// <summary>
    /// Expected sections in order.
    /// </summary>
    public required IReadOnlyList<SectionContainsSlidesParameters> Sections { get; init; }
}
