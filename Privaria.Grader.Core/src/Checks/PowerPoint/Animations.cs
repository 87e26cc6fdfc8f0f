/*
 * Grades PowerPoint animation checks from a slide's timing tree. Of collects the time nodes that
 * carry a preset class and target the shape's id. Is compares each node with a named preset
 * signature. The effect check passes when any effect matches. The motion-path check keeps only
 * path-class effects, fails when none match and, with Only set, also requires every path to match.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

internal static class Animations
{
    // The entrance and exit effects a shape's time node names, in the order they play
    public static IReadOnlyList<AnimationEffect> Of(PptSlide slide, PptShape shape)
    {
        // The id is formatted invariantly so it compares as text with the spTgt spid attribute.
        var id = shape.Id.ToString(CultureInfo.InvariantCulture);
        // A slide with no timing yields an empty list rather than null.
        return slide.Timing?.Descendants(PptNs.P + "cTn")
            .Where(c => c.Attribute("presetClass") != null &&
                        c.Descendants(PptNs.P + "spTgt").Any(t => t.Attribute("spid")?.Value == id))
            .Select(c => new AnimationEffect(c)).ToList() ?? [];
    }

    /// <summary>
    /// Yields null instead of throwing when the text does not parse as a number.
    /// </summary>
    public static double? Milliseconds(string? value) =>
        NumberMatcher.TryParse(value, out var parsed) ? parsed : null;

    /// <summary>
    /// The subtype is optional: a preset without presetSubtype matches any subtype, so entr/10
    /// accepts an effect entr/10 with subtype 16.
    /// </summary>
    public static bool Is(AnimationEffect effect, JsonObject preset) =>
        effect.PresetClass == preset["presetClass"]?.GetValue<string>() &&
        effect.PresetId.ToString(CultureInfo.InvariantCulture) == preset["presetID"]?.GetValue<string>() &&
        (preset["presetSubtype"]?.GetValue<string>() is not { } subtype ||
         effect.PresetSubtype.ToString(CultureInfo.InvariantCulture) == subtype);

    public static PptShape Target(PptContext context, SlideSelector slideSelector, ShapeSelector selector, out PptSlide slide)
    {
        // The slide is resolved first because the shape is looked up within that slide.
        slide = context.Slide(slideSelector);
        return context.Shape(slide, selector);
    }
}

[Check(ExamApp.PowerPoint, "animation_effect_is")]
internal sealed class AnimationEffectCheck : PptCheck<AnimationEffectParameters>
{
    protected override CheckResult Grade(PptContext context, AnimationEffectParameters parameters)
    {
        var preset = Presets.Signature("animations", parameters.Effect);
        var shape = Animations.Target(context, parameters.Slide, parameters.Shape, out var slide);
        var effects = Animations.Of(slide, shape);
        // The failure message separates "no animation at all" from "some other animation";
        // observed effects are joined with ", ".
        return CheckResult.From(effects.Any(e => Animations.Is(e, preset)),
            $"{parameters.Shape.Describe()} có hiệu ứng {parameters.Effect}.",
            effects.Count == 0
                ? $"{parameters.Shape.Describe()} chưa có hiệu ứng hoạt hình."
                : $"{parameters.Shape.Describe()} có hiệu ứng khác {parameters.Effect}.",
            parameters.Effect, string.Join(", ", effects));
    }
}

[Check(ExamApp.PowerPoint, "animation_motion_path_is")]
internal sealed class AnimationMotionPathCheck : PptCheck<AnimationMotionPathParameters>
{
    protected override CheckResult Grade(PptContext context, AnimationMotionPathParameters parameters)
    {
        var preset = Presets.Signature("animations", parameters.Path);
        var shape = Animations.Target(context, parameters.Slide, parameters.Shape, out var slide);
        var paths = Animations.Of(slide, shape).Where(e => e.PresetClass == "path").ToList();
        var observed = string.Join(", ", paths);
        if (!paths.Any(e => Animations.Is(e, preset)))
        {
            return CheckResult.Fail($"{parameters.Shape.Describe()} chưa có đường chuyển động {parameters.Path}.",
                parameters.Path, observed);
        }

        // Without Only, one matching path is enough; with Only, any extra non-matching path fails.
        return CheckResult.From(!parameters.Only || paths.All(e => Animations.Is(e, preset)),
            $"{parameters.Shape.Describe()} có đường chuyển động {parameters.Path}.",
            $"{parameters.Shape.Describe()} còn đường chuyển động khác ngoài {parameters.Path}.",
            parameters.Path, observed);
    }
}
