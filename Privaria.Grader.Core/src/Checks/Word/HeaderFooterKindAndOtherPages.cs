/*
 * Two parameter enums, each mapped to its lowercase JSON string: "header" or "footer", and
 * "opposite" or "any" for other pages.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<HeaderFooterKind>))]
public enum HeaderFooterKind
{
	[JsonStringEnumMemberName("header")]
	Header,
	[JsonStringEnumMemberName("footer")]
	Footer
}

[JsonConverter(typeof(JsonStringEnumConverter<OtherPages>))]
public enum OtherPages
{
	[JsonStringEnumMemberName("opposite")]
	Opposite,
	[JsonStringEnumMemberName("any")]
	Any
}
