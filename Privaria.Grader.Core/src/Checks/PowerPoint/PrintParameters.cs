/*
 * Parameter records for PowerPoint print checks, where Validate lazily yields one message per
 * broken rule and an empty sequence means valid.
 */
namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record PrintOptionsParameters : IValidatableParameters
{
    // One or more of copies, collate, output must be specified. Copies must be ≥ 1.
    public int? Copies { get; init; }
    public bool? Collate { get; init; }
    public string? Output { get; init; }

    public IEnumerable<string> Validate()
    {
        if (Copies is null && Collate is null && Output is null)
        {
            yield return "give at least one of copies, collate, output";
        }
        // Copies = 0 yields only this message, because a set value still counts as given for the
        // first rule.
        if (Copies is int c && c < 1)
        {
            yield return "copies must be at least 1";
        }
    }
}

public sealed record NotesOrientationParameters
{
    /// <summary>
    /// Required, so every initializer must set it.
    /// </summary>
    public required PageOrientation Orientation { get; init; }
}
