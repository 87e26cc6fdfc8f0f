/*
 * Enums for alignment and line-spacing parameters, each read from and written to JSON as the
 * lowercase string in its JsonStringEnumMemberName attribute.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// HorizontalAlign and VerticalAlign both spell a member "center"; the enum type, not the string,
/// tells them apart.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HorizontalAlign>))]
public enum HorizontalAlign
{
	[JsonStringEnumMemberName("left")]
	Left,
	[JsonStringEnumMemberName("center")]
	Center,
	[JsonStringEnumMemberName("right")]
	Right
}

[JsonConverter(typeof(JsonStringEnumConverter<VerticalAlign>))]
public enum VerticalAlign
{
	[JsonStringEnumMemberName("top")]
	Top,
	[JsonStringEnumMemberName("center")]
	Center,
	[JsonStringEnumMemberName("bottom")]
	Bottom
}

[JsonConverter(typeof(JsonStringEnumConverter<LineSpacingRule>))]
public enum LineSpacingRule
{
	[JsonStringEnumMemberName("multiple")]
	Multiple,
	[JsonStringEnumMemberName("exactly")]
	Exactly,
	[JsonStringEnumMemberName("atLeast")]
	AtLeast
}
