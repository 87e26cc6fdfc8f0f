using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

public sealed record TextboxTextEqualsParameters : TextMatchOptions
{
    /// <summary> Which textbox; defaults to the first textbox. </summary>
    public DrawingLocator Target { get; init; } = new DrawingLocator { Kind = DrawingTarget.Textbox };

    /// <summary>
    /// Required. How it is matched comes from the inherited TextMatchOptions.
    /// </summary>
    public required string Text { get; init; }
}
