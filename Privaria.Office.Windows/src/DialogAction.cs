/*
 * Names the two dialog actions, which System.Text.Json writes and reads as the strings "close" and
 * "command".
 */
using System.Text.Json.Serialization;

namespace Privaria.Office.Windows;

[JsonConverter(typeof(JsonStringEnumConverter<DialogAction>))]
public enum DialogAction
{
    [JsonStringEnumMemberName("close")] Close,
    [JsonStringEnumMemberName("command")] Command
}
