using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// The JSON converter reads and writes these camelCase names, so renaming one breaks existing
/// answer-key files.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SlideRegion>))]
public enum SlideRegion
{
	[JsonStringEnumMemberName("left")]
	Left,
	[JsonStringEnumMemberName("right")]
	Right,
	[JsonStringEnumMemberName("top")]
	Top,
	[JsonStringEnumMemberName("bottom")]
	Bottom,
	[JsonStringEnumMemberName("topLeft")]
	TopLeft,
	[JsonStringEnumMemberName("topRight")]
	TopRight,
	[JsonStringEnumMemberName("bottomLeft")]
	BottomLeft,
	[JsonStringEnumMemberName("bottomRight")]
	BottomRight
}

/// <summary>
/// Serialized by the camelCase names below, so renaming a member's JSON name invalidates stored
/// checks.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ZoomKind>))]
public enum ZoomKind
{
	[JsonStringEnumMemberName("slide")]
	Slide,
	[JsonStringEnumMemberName("section")]
	Section,
	[JsonStringEnumMemberName("summary")]
	Summary
}
