/*
 * Grades whether the animation effects on one target shape last a given number of milliseconds. It
 * can be narrowed to one named effect, whose signature is looked up in the "animations"
 * calibration presets. Every matching effect must be within tolerance, so a single off-duration
 * effect fails the whole check.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// <c>animation_duration_equals</c>: effect <c>effect</c> on a shape has duration <c>ms</c>.
/// </summary>
[Check(ExamApp.PowerPoint, "animation_duration_equals")]
internal sealed class AnimationDurationCheck : PptCheck<AnimationDurationParameters>
{
    protected override CheckResult Grade(PptContext context, AnimationDurationParameters parameters)
    {
        // With no effect named, expected stays null and every effect on the shape is graded.
        var expected = parameters.Effect is { } name ? Presets.Signature("animations", name) : null;
        var shape = Animations.Target(context, parameters.Slide, parameters.Shape, out var slide);

        var effects = Animations.Of(slide, shape).Where(e => expected is null || Animations.Is(e, expected)).ToList();

        if (effects.Count == 0)
            return CheckResult.Fail($"{parameters.Shape.Describe()} chưa có hiệu ứng {parameters.Effect}.");

        // An effect with no recorded duration counts as 0 ms, so with ms=500 it fails unless the
        // tolerance covers the full 500.
        var value = effects.Select(e => e.DurationMs ?? 0).ToList();
        var shown = string.Join(", ", value.Select(d => NumberMatcher.Format(d) + " ms"));

        return CheckResult.From(
            value.All(d => NumberMatcher.Matches(parameters.Ms, d, parameters.Tolerance)),
            $"Thời lượng hiệu ứng là {NumberMatcher.Format(parameters.Ms)} ms.",
            $"Thời lượng hiệu ứng là {shown}, cần {NumberMatcher.Format(parameters.Ms)} ms.",
            expected: NumberMatcher.Format(parameters.Ms) + " ms",
            actual: shown);
    }
}
