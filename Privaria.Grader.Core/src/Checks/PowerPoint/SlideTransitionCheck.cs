/*
 * Grades whether the chosen slides, or all slides when none are chosen, have the transition named
 * by effect. Each p:transition is compared with the signature calibrated under "transitions", and
 * the messages name the failing slides by index.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// <c>slide_transition_is</c>: the chosen slides have transition <c>effect</c>.
/// </summary>
[Check(ExamApp.PowerPoint, "slide_transition_is")]
internal sealed class SlideTransitionCheck : PptCheck<SlideTransitionParameters>
{
    protected override CheckResult Grade(PptContext context, SlideTransitionParameters parameters)
    {
        var signature = Presets.Signature("transitions", parameters.Effect);

        // A slide fails if it has no transition or if XmlSignature reports any difference from the
        // signature.
        var misdone = Transitions.Slides(context, parameters.Slides)
            .Where(s => s.Transition is null || XmlSignature.Differences(s.Transition, signature).Count > 0)
            .Select(s => s.Index).ToList();

        return CheckResult.From(misdone.Count == 0,
            $"Các slide có hiệu ứng chuyển tiếp {parameters.Effect}.",
            $"Slide {PptText.Slides(misdone)} chưa có hiệu ứng chuyển tiếp {parameters.Effect}.",
            expected: parameters.Effect,
            actual: misdone.Count == 0 ? parameters.Effect : "sai ở slide " + PptText.Slides(misdone));
    }
}
