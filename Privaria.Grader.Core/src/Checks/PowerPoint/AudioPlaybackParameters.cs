namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Parameters for <c>audio_playback_settings</c>: an audio shape is configured as required (play, fade, loop).</summary>
/// <param name="Slide">Selector for the slides that should contain the audio.</param>
/// <param name="Shape">Selector for the audio shape. When absent, the single audio shape across the selected slides.</param>
/// <param name="FadeInMs">Required audio fade-in in milliseconds. When absent, no fade is required.</param>
/// <param name="FadeToleranceMs">Allowed deviation from FadeInMs. Default 100ms.</param>
/// <param name="Start">Required trigger. When absent, any start is accepted.</param>
/// <param name="AcrossSlides">Required narration scope. When absent, any scope is accepted.</param>
/// <param name="Loop">Required loop setting. When absent, any loop setting is accepted.</param>
public sealed record AudioPlaybackParameters
{
    public required SlideSelector Slide { get; init; }
    public ShapeSelector? Shape { get; init; }
    public int? FadeInMs { get; init; }
    /// <summary>
    /// The initializer keeps 100 when the JSON omits it, so FadeInMs 2000 accepts 1900 to 2100 ms.
    /// </summary>
    public int FadeToleranceMs { get; init; } = 100;
    /// <summary>
    /// For these three nullable settings, null means unchecked, so an explicit false is a stricter
    /// requirement than leaving the value out.
    /// </summary>
    public MediaStart? Start { get; init; }
    public bool? AcrossSlides { get; init; }
    public bool? Loop { get; init; }
}
