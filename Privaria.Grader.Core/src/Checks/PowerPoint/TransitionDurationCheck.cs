/*
 * Grades whether the transitions of the chosen slides last ms within tolerance. Transitions
 * supplies the slide selection and reads each duration from p14:dur, falling back to the spd
 * speed. Slides with no transition count as wrong.
 */
using System.Globalization;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// <c>transition_duration_equals</c>: the transitions of the chosen slides last <c>ms</c>.
/// </summary>
[Check(ExamApp.PowerPoint, "transition_duration_equals")]
internal sealed class TransitionDurationCheck : PptCheck<TransitionDurationParameters>
{
    protected override CheckResult Grade(PptContext context, TransitionDurationParameters parameters)
    {
        // A null duration, which only happens when the slide has no transition, fails that slide.
        var wrong = Transitions.Slides(context, parameters.Slides)
            .Where(s => Transitions.DurationMs(s.Transition) is not { } ms
                        || !NumberMatcher.Matches(parameters.Ms, ms, parameters.Tolerance))
            .ToList();

        return CheckResult.From(wrong.Count == 0,
            $"Thời lượng chuyển tiếp là {NumberMatcher.Format(parameters.Ms)} ms.",
            $"Slide {PptText.Slides(wrong.Select(s => s.Index))} có thời lượng chuyển tiếp khác {NumberMatcher.Format(parameters.Ms)} ms.",
            expected: NumberMatcher.Format(parameters.Ms) + " ms",
            actual: string.Join(", ", wrong.Take(5).Select(s => $"{s}: {Transitions.DurationMs(s.Transition)?.ToString(CultureInfo.InvariantCulture) ?? "không có"}")));
    }
}

internal static class Transitions
{
    /// <summary>
    /// A null or empty selector list means every slide in the presentation; otherwise each selector
    /// is resolved through context.Slide in the given order.
    /// </summary>
    public static IEnumerable<PptSlide> Slides(PptContext context, IReadOnlyList<SlideSelector> selectors) =>
        selectors is { Count: > 0 }
            ? selectors.Select(context.Slide)
            : context.Presentation.Slides;

    /// <summary>p14:dur, or the duration implied by the <c>spd</c> speed.</summary>
    public static double? DurationMs(XElement? transition)
    {
        if (transition is null) return null;
        if (Animations.Milliseconds(transition.Attribute(PptNs.P14 + "dur")?.Value) is { } ms) return ms;

        // When p14:dur gives no milliseconds, spd maps slow to 1000 ms, med to 750 ms, and any
        // other value or no spd at all to 500 ms.
        return transition.Attribute("spd")?.Value switch
        {
            "slow" => 1000,
            "med" => 750,
            _ => 500,
        };
    }
}
