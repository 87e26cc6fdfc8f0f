/*
 * Declares the two attempt modes, exam and practice, which serialize to lowercase JSON strings.
 */
using System.Text.Json.Serialization;

namespace Privaria.App.Api;

// JsonStringEnumConverter 用于把 C# enum 按字符串序列化，以匹配后端的枚举字面量。
[JsonConverter(typeof(JsonStringEnumConverter<AttemptMode>))]
public enum AttemptMode
{
    [JsonStringEnumMemberName("exam")]
    Exam,
    [JsonStringEnumMemberName("practice")]
    Practice,
}
