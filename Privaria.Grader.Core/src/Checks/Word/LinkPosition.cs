/*
 * Link position parameter, read from JSON as "anywhere" or "end" by the string converter.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<LinkPosition>))]
public enum LinkPosition
{
	[JsonStringEnumMemberName("anywhere")]
	Anywhere,
	[JsonStringEnumMemberName("end")]
	End
}
