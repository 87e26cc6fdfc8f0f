/*
 * Grade outcome serialized as "pass", "fail" or "error"; an unset value is Pass, the first member.
 */
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Engine;

[JsonConverter(typeof(JsonStringEnumConverter<GradeStatus>))]
public enum GradeStatus
{
	[JsonStringEnumMemberName("pass")]
	Pass,

	[JsonStringEnumMemberName("fail")]
	Fail,

	[JsonStringEnumMemberName("error")]
	Error
}
