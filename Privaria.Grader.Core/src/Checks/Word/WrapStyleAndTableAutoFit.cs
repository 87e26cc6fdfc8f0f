/*
 * Wrap style and table autofit parameters, each mapped to the camel-cased JSON name in its
 * attribute, such as "topAndBottom".
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<WrapStyle>))]
public enum WrapStyle
{
	[JsonStringEnumMemberName("inline")]
	Inline,
	[JsonStringEnumMemberName("square")]
	Square,
	[JsonStringEnumMemberName("tight")]
	Tight,
	[JsonStringEnumMemberName("through")]
	Through,
	[JsonStringEnumMemberName("topAndBottom")]
	TopAndBottom,
	[JsonStringEnumMemberName("behindText")]
	BehindText,
	[JsonStringEnumMemberName("inFrontOfText")]
	InFrontOfText
}

/// <summary>
/// Any is the first member, so an unset TableAutoFit holds Any by default, just as an unset
/// WrapStyle holds Inline.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<TableAutoFit>))]
public enum TableAutoFit
{
	[JsonStringEnumMemberName("any")]
	Any,
	[JsonStringEnumMemberName("contents")]
	Contents,
	[JsonStringEnumMemberName("window")]
	Window,
	[JsonStringEnumMemberName("fixed")]
	Fixed
}
