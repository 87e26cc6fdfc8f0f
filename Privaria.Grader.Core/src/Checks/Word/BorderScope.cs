/*
 * Border scope parameter, named in JSON as "wholeDocument" or "firstPage" by the string converter.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<BorderScope>))]
public enum BorderScope
{
	[JsonStringEnumMemberName("wholeDocument")]
	WholeDocument,
	[JsonStringEnumMemberName("firstPage")]
	FirstPage
}
