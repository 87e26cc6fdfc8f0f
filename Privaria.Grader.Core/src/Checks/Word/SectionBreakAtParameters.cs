namespace Privaria.Grader.Core.Checks.Word;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

/// <summary>Parameters for <c>word.section-break-at</c>: a break of the given kind at an anchor.</summary>
public sealed record SectionBreakAtParameters : IValidatableParameters
{
    /// <summary>The kind of break that must start the following section.</summary>
    public required SectionBreakType Kind { get; init; }

    /// <summary>The anchor paragraph, or <c>null</c> to use <see cref="AfterText"/>.</summary>
    public ParagraphLocator? Before { get; init; }

    /// <summary>Anchor on the paragraph carrying this text, when <see cref="Before"/> is unset.</summary>
    public string? AfterText { get; init; }

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // Both set and both unset fail alike: exactly one anchor must be given.
        if ((Before is null) == (AfterText is null))
        {
            yield return "give exactly one of before or afterText";
            // Stop so a locator given alongside afterText reports only this problem, not its own
            // as well.
            yield break;
        }

        if (Before is not null)
        {
            // The name labels each locator problem.
            foreach (string problem in Before.Validate("before"))
            {
                yield return problem;
            }
        }
    }
}
