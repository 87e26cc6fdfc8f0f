/*
 * Position parameters for notes and symbols, each mapped to the lowercase JSON string in its
 * attribute.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<NotePosition>))]
public enum NotePosition
{
	[JsonStringEnumMemberName("anywhere")]
	Anywhere,
	[JsonStringEnumMemberName("end")]
	End,
	[JsonStringEnumMemberName("after")]
	After
}

/// <summary>
/// SymbolPosition adds Start and Before; it shares only Anywhere, End and After with NotePosition.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SymbolPosition>))]
public enum SymbolPosition
{
	[JsonStringEnumMemberName("anywhere")]
	Anywhere,
	[JsonStringEnumMemberName("start")]
	Start,
	[JsonStringEnumMemberName("end")]
	End,
	[JsonStringEnumMemberName("before")]
	Before,
	[JsonStringEnumMemberName("after")]
	After
}
