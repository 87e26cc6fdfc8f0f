/*
 * Page orientation parameter, read from JSON as "portrait" or "landscape" by the string converter.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<PageOrientation>))]
public enum PageOrientation
{
	[JsonStringEnumMemberName("portrait")]
	Portrait,
	[JsonStringEnumMemberName("landscape")]
	Landscape
}
