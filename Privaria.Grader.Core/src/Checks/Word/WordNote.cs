/*
 * Pairs a note's kind, id and text with its reference element and containing paragraph.
 */
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal sealed record WordNote(NoteKind Kind, string Id, string Text, XElement Reference, WordParagraph Paragraph);
