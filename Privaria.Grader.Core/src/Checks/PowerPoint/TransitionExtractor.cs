/*
 * Records the p:transition of slide 1 for the "transitions" calibration set that
 * SlideTransitionCheck compares against.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The <c>p:transition</c> element on slide 1.</summary>
[CalibrationExtractor(ExamApp.PowerPoint, "transitions")]
internal sealed class TransitionExtractor : PptCalibrationExtractor
{
    protected override JsonObject? Fingerprint(PptSlide slide)
    {
        var transition = slide.Transition;
        // A transition with no child elements yields null, so that sample is rejected.
        return transition is null || !transition.HasElements ? null : XmlSignature.Capture(transition, ["sndAc"]);
    }
}
