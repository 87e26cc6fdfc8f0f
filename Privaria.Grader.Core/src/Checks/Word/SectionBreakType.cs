/*
 * Section break type parameter; its four members map to camel-cased JSON names such as "nextPage"
 * and "evenPage".
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<SectionBreakType>))]
public enum SectionBreakType
{
	[JsonStringEnumMemberName("nextPage")]
	NextPage,
	[JsonStringEnumMemberName("continuous")]
	Continuous,
	[JsonStringEnumMemberName("evenPage")]
	EvenPage,
	[JsonStringEnumMemberName("oddPage")]
	OddPage
}
