namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Names the slide the checks look at and the words the inserted slide must echo.
/// </summary>
public sealed record SlideInsertedFromFileParameters
{
    /// <summary>Which slide to test.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>Fragment that tells the new slide apart from the ones already there.</summary>
    public required string TextContains { get; init; }

    /// <summary>File the slide came from, if the rule names one.</summary>
    public string? Source { get; init; }
}
