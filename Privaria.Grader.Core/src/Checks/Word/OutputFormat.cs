/*
 * Output format parameter whose eight members map to lowercase JSON names written like file
 * extensions without the dot, from "txt" to "rtf".
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Word;

[JsonConverter(typeof(JsonStringEnumConverter<OutputFormat>))]
public enum OutputFormat
{
	[JsonStringEnumMemberName("txt")]
	Txt,
	[JsonStringEnumMemberName("pdf")]
	Pdf,
	[JsonStringEnumMemberName("xps")]
	Xps,
	[JsonStringEnumMemberName("docx")]
	Docx,
	[JsonStringEnumMemberName("dotx")]
	Dotx,
	[JsonStringEnumMemberName("docm")]
	Docm,
	[JsonStringEnumMemberName("dotm")]
	Dotm,
	[JsonStringEnumMemberName("rtf")]
	Rtf
}
