/*
 * A JSON-named drawing target for check parameters, and an internal drawing kind with no JSON
 * mapping.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<DrawingTarget>))]
public enum DrawingTarget
{
	[JsonStringEnumMemberName("any")]
	Any,
	[JsonStringEnumMemberName("picture")]
	Picture,
	[JsonStringEnumMemberName("shape")]
	Shape,
	[JsonStringEnumMemberName("textbox")]
	Textbox,
	[JsonStringEnumMemberName("smartArt")]
	SmartArt,
	[JsonStringEnumMemberName("chart")]
	Chart,
	[JsonStringEnumMemberName("model3D")]
	Model3D
}

/// <summary>
/// Unlike DrawingTarget, this enum has Group and Other but no Any, and carries no JSON converter.
/// </summary>
internal enum DrawingKind
{
	Picture,
	Shape,
	Textbox,
	Group,
	SmartArt,
	Chart,
	Model3D,
	Other
}
