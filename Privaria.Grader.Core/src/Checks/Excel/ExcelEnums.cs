/*
 * Defines the fixed vocabularies used by Excel check parameters: formatting aspects,
 * conditional-formatting operators, chart placement and axis, sparkline types, table style toggles
 * and sort direction. Each enum carries the generic string enum converter, so JSON is written with
 * the camelCase strings from JsonStringEnumMemberName rather than the C# member names or numbers.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Alignment facet categories.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<FormatAspect>))]
public enum FormatAspect
{
	/// <summary>
	/// The JSON string, not the C# identifier, is what profiles contain: renaming Font keeps
	/// profiles readable, while changing "font" breaks every profile that uses it.
	/// </summary>
	[JsonStringEnumMemberName("font")] Font,
	[JsonStringEnumMemberName("fill")] Fill,
	[JsonStringEnumMemberName("border")] Border,
	[JsonStringEnumMemberName("numberFormat")] NumberFormat,
	[JsonStringEnumMemberName("alignment")] Alignment,
	[JsonStringEnumMemberName("merge")] Merge,
}

/// <summary>Conditional formatting operators.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<CfOperator>))]
public enum CfOperator
{
	/// <summary>
	/// Member order sets the underlying integers (GreaterThan is 0, NotBetween is 7), so new
	/// operators belong at the end to keep existing numbers stable.
	/// </summary>
	[JsonStringEnumMemberName("greaterThan")] GreaterThan,
	[JsonStringEnumMemberName("lessThan")] LessThan,
	[JsonStringEnumMemberName("between")] Between,
	[JsonStringEnumMemberName("equal")] Equal,
	[JsonStringEnumMemberName("notEqual")] NotEqual,
	[JsonStringEnumMemberName("greaterThanOrEqual")] GreaterThanOrEqual,
	[JsonStringEnumMemberName("lessThanOrEqual")] LessThanOrEqual,
	[JsonStringEnumMemberName("notBetween")] NotBetween,
}

/// <summary>Chart placement options.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChartPlacement>))]
public enum ChartPlacement
{
	/// <summary>
	/// Only these two strings are accepted; any other JSON value for ChartPlacement fails
	/// deserialization with a JsonException.
	/// </summary>
	[JsonStringEnumMemberName("right")] Right,
	[JsonStringEnumMemberName("below")] Below,
}

/// <summary>Chart axis orientation.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChartAxis>))]
public enum ChartAxis
{
	[JsonStringEnumMemberName("value")] Value,
	[JsonStringEnumMemberName("category")] Category,
}

/// <summary>Sparkline flavours.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<SparklineType>))]
public enum SparklineType
{
	[JsonStringEnumMemberName("line")] Line,
	[JsonStringEnumMemberName("column")] Column,
	[JsonStringEnumMemberName("winLoss")] WinLoss,
}

/// <summary>Table style toggle options.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<TableStyleOption>))]
public enum TableStyleOption
{
	[JsonStringEnumMemberName("rowStripes")] RowStripes,
	[JsonStringEnumMemberName("columnStripes")] ColumnStripes,
	[JsonStringEnumMemberName("firstColumn")] FirstColumn,
	[JsonStringEnumMemberName("lastColumn")] LastColumn,
	[JsonStringEnumMemberName("headerRow")] HeaderRow,
	[JsonStringEnumMemberName("totalRow")] TotalRow,
	[JsonStringEnumMemberName("filterButton")] FilterButton,
}

/// <summary>Sort direction.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<SortOrder>))]
public enum SortOrder
{
	/// <summary>
	/// Ascending is value 0, so an unset SortOrder field reads as ascending.
	/// </summary>
	[JsonStringEnumMemberName("ascending")] Ascending,
	[JsonStringEnumMemberName("descending")] Descending,
}
