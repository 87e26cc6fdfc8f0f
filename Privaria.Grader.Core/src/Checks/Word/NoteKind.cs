/*
 * Note kind parameter, read from JSON as "footnote" or "endnote" through the string converter.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<NoteKind>))]
public enum NoteKind
{
	[JsonStringEnumMemberName("footnote")]
	Footnote,
	[JsonStringEnumMemberName("endnote")]
	Endnote
}
