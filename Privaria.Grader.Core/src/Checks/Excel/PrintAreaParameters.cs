using System.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the "print area of the sheet is set" check.
/// Takes sheet name and A1-style range list.
/// </summary>
public sealed record PrintAreaParameters : IValidatableParameters
{
    /// <summary>Sheet name to check.</summary>
    public required string Sheet { get; init; }

    /// <summary>A1-style print area. Expected range list, e.g. <c>A1:B47,C48,D:D</c>.</summary>
    public required string Range { get; init; }

    /// <summary>Report range's validity on task's load.</summary>
    public IEnumerable<string> Validate()
    {
        // Each comma-separated piece is parsed on its own, untrimmed, and one failing piece fails
        // the list; A1:B47,C48,D:D is checked as three ranges.
        if (Range.Split(',').Any(r => !RangeRef.TryParse(r, out _, true)))
            yield return $"range '{Range}' is not a range list such as A1:E16";
    }
}
