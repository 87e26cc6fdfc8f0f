using System.Text.Json.Serialization;

namespace Privaria.Exam.Package;

/// <summary>The Office application a paper is taken in. Written as "word", "excel" and "powerpoint".</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExamApp>))]
public enum ExamApp
{
    [JsonStringEnumMemberName("word")] Word,
    [JsonStringEnumMemberName("excel")] Excel,
    [JsonStringEnumMemberName("powerpoint")] PowerPoint
}

/// <summary>The user folder a resource is copied into before the exam starts.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ResourceFolder>))]
public enum ResourceFolder
{
    [JsonStringEnumMemberName("documents")] Documents,
    [JsonStringEnumMemberName("pictures")] Pictures,
    [JsonStringEnumMemberName("videos")] Videos,
    [JsonStringEnumMemberName("models3d")] Models3d
}
