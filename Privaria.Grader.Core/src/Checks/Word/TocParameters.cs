namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// From defaults to level 1; To has no default and must be set.
/// </summary>
public sealed record TocLevelsParameters{ public int From { get; init; } = 1 ; public required int To { get; init; } }

/// <summary>
/// All constraints are optional: placement right after a paragraph, the page the TOC starts on
/// (-1 = last page) and the allowed TOC titles.
/// </summary>
public sealed record TocInsertedParameters : ILiveDependentParameters, IValidatableParameters
{
    public ParagraphLocator? After { get; init; }

    public int? Page { get; init; }

    public IReadOnlyList<string>? Heading { get; init; }

    /// <summary>A page, here or in the After locator, can only be read from the live rendering.</summary>
    public bool RequiresLive => Page != null || After?.Page != null;

    public IEnumerable<string> Validate()
    {
        if (After != null)
            foreach (var error in After.Validate("after"))
                yield return error;
        if (Page == 0) yield return "page is 1-based (-1 is the last page)";
    }
}
