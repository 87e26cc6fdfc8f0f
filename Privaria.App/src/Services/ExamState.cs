/*
 * Lists the phases of one session, from not started to finished.
 */
namespace Privaria.App.Services;

/// <summary>单次会话阶段。</summary>
public enum ExamState
{
    NotStarted,
    InProgress,
    AllSubmitted,
    Finished,
}
