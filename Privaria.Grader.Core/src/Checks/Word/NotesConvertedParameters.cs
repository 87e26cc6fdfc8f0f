/*
 * Holds the note kind that notes must be converted to, with optional text.
 */
namespace Privaria.Grader.Core.Checks.Word;

public sealed record NotesConvertedParameters{ public required NoteKind To { get; init; } public string? Text { get; init; }
}
