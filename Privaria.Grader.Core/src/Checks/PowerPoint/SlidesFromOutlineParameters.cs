using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Lists the slides to add, with enough structure to say whether titles and bodies came out right.
/// </summary>
public sealed record SlidesFromOutlineParameters
    : IValidatableParameters
{
    /// <summary>Slide the new ones go after.</summary>
    public required SlideSelector After { get; init; }

    /// <summary>Title per new slide, in order. Leave empty when texts are given instead.</summary>
    public IReadOnlyList<string> Titles { get; init; } = [];

    /// <summary>Body lines per slide. Null leaves the bodies unchecked.</summary>
    public IReadOnlyList<IReadOnlyList<string>>? Bodies { get; init; }

    /// <summary>Text per new slide, used instead of titles.</summary>
    public IReadOnlyList<string> Texts { get; init; } = [];

    /// <summary>Slide that comes right after the new ones; needed when texts are given.</summary>
    public SlideSelector? FollowedBy { get; init; }

    /// <inheritdoc/>
    public IEnumerable<string> Validate()
    {
        // This is true when both lists are empty or both are filled, and either case is rejected.
        if ((Titles.Count == 0) == (Texts.Count == 0))
        {
            yield return "give exactly one of titles or texts";
        }

        // Bodies pair with titles by index, so when only texts are given, a non-null Bodies must
        // be empty.
        if (Bodies is not null && Bodies.Count != Titles.Count)
        {
            yield return "bodies must have one list per title";
        }

        // This runs even after earlier failures, so one call lists every problem.
        if (Texts.Count > 0 && FollowedBy is null)
        {
            yield return "texts needs followedBy to know where the new slides end";
        }
    }
}
