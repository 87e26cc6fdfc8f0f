/*
 * Parameters naming a drawing and the wrap style it must have.
 */
namespace Privaria.Grader.Core.Checks.Word;

public sealed record ObjectWrapIsParameters
{
    /// <summary>
    /// Required, with no default picture or textbox target, unlike the sibling records.
    /// </summary>
    public required DrawingLocator Target { get; init; }

    public required WrapStyle Wrap { get; init; }
}
