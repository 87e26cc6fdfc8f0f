/*
 * Defines the fixed vocabularies used by PowerPoint check parameters: shape kinds, shadow kinds,
 * media kind and start mode, page orientation, edges and positioning modes. As with the other
 * option enums, the generic string enum converter writes each value as the camelCase string in its
 * JsonStringEnumMemberName attribute, so those strings, not the member names, are what profiles
 * contain.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Shape classification buckets.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ShapeKind>))]
public enum ShapeKind
{
	[JsonStringEnumMemberName("shape")] Shape,
	[JsonStringEnumMemberName("picture")] Picture,
	[JsonStringEnumMemberName("video")] Video,
	[JsonStringEnumMemberName("audio")] Audio,
	[JsonStringEnumMemberName("group")] Group,
	[JsonStringEnumMemberName("table")] Table,
	[JsonStringEnumMemberName("chart")] Chart,
	[JsonStringEnumMemberName("smartArt")] SmartArt,
	/// <summary>
	/// The JSON spelling is "model3d", keeping the member's lowercase d.
	/// </summary>
	[JsonStringEnumMemberName("model3d")] Model3d,
	[JsonStringEnumMemberName("slideZoom")] SlideZoom,
	[JsonStringEnumMemberName("sectionZoom")] SectionZoom,
	[JsonStringEnumMemberName("summaryZoom")] SummaryZoom,
	[JsonStringEnumMemberName("ink")] Ink,
	[JsonStringEnumMemberName("connector")] Connector,
	/// <summary>
	/// Other is the last member with value 14, so any kind inserted above it shifts its number.
	/// </summary>
	[JsonStringEnumMemberName("other")] Other,
}

/// <summary>Picture effect kinds.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ShadowKind>))]
public enum ShadowKind
{
	[JsonStringEnumMemberName("inner")] Inner,
	[JsonStringEnumMemberName("outer")] Outer,
}

/// <summary>Media comparison mode.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MediaKind>))]
public enum MediaKind
{
	/// <summary>
	/// Shares the strings "video" and "audio" with ShapeKind but is a separate type, so values of
	/// one cannot be assigned to the other without a cast.
	/// </summary>
	[JsonStringEnumMemberName("video")] Video,
	[JsonStringEnumMemberName("audio")] Audio,
}

/// <summary>Media trigger modes.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MediaStart>))]
public enum MediaStart
{
	/// <summary>
	/// Click is value 0 and therefore the default for an unset MediaStart field.
	/// </summary>
	[JsonStringEnumMemberName("click")] Click,
	[JsonStringEnumMemberName("inClickSequence")] InClickSequence,
	[JsonStringEnumMemberName("whenClickedOn")] WhenClickedOn,
	[JsonStringEnumMemberName("automatically")] Automatically,
}

/// <summary>Page orientations.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PageOrientation>))]
public enum PageOrientation
{
	[JsonStringEnumMemberName("portrait")] Portrait,
	[JsonStringEnumMemberName("landscape")] Landscape,
}

/// <summary>Alignment axes.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Edge>))]
public enum Edge
{
	[JsonStringEnumMemberName("left")] Left,
	[JsonStringEnumMemberName("right")] Right,
	[JsonStringEnumMemberName("top")] Top,
	[JsonStringEnumMemberName("bottom")] Bottom,
}

/// <summary>Positioning rule kinds.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PositionMode>))]
public enum PositionMode
{
	/// <summary>
	/// Region is value 0 and therefore the default for an unset PositionMode field.
	/// </summary>
	[JsonStringEnumMemberName("region")] Region,
	[JsonStringEnumMemberName("rightOf")] RightOf,
	[JsonStringEnumMemberName("leftOf")] LeftOf,
	[JsonStringEnumMemberName("above")] Above,
	[JsonStringEnumMemberName("below")] Below,
	[JsonStringEnumMemberName("inside")] Inside,
}
