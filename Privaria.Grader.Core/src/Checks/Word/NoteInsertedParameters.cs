/*
 * Holds the options for a note-insertion check: the note kind, the target paragraph, the position
 * within it, an optional anchor and the note text.
 */
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Validate returns the paragraph errors, then one anchor error whenever Position being After and
/// Anchor being set disagree, for example After with no Anchor, or End with an Anchor.
/// </summary>
public sealed record NoteInsertedParameters : TextMatchOptions, IValidatableParameters{ public NoteKind Kind { get; init; } = NoteKind.Footnote; public required ParagraphLocator Paragraph { get; init; } public NotePosition Position { get; init; } = NotePosition.End; public string? Anchor { get; init; } public required string Text { get; init; } public IEnumerable<string> Validate() => Paragraph.Validate("paragraph").Concat(Position == NotePosition.After == (Anchor is not null) ? [] : ["anchor is needed with position after and only then"]);
}
