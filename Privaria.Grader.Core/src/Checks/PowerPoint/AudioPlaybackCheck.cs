using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using System.Globalization;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Kiểm tra thiết lập phát một file âm thanh (fade in, bắt đầu, phát xuyên slide,
/// lặp) của shape âm thanh trên slide.</summary>
[Check(ExamApp.PowerPoint, "audio_playback_settings")]
internal sealed class AudioPlaybackCheck : PptCheck<AudioPlaybackParameters>
{
    protected override CheckResult Grade(PptContext context, AudioPlaybackParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        // With no shape selector given, the audio shape on the slide is picked.
        var shape = context.Shape(slide, parameters.Shape ?? new ShapeSelector { Kind = ShapeKind.Audio });
        // Formatted with the invariant culture so it compares as text against the spid attributes
        // in the timing XML.
        string spid = shape.Id.ToString(CultureInfo.InvariantCulture);
        var differences = new List<string>();

        if (parameters.FadeInMs is int wantedFade)
        {
            // A missing p14:fade element or "in" attribute counts as 0 ms. So a wanted fade of 0
            // passes on a clip with no fade at all.
            double actual = Animations.Milliseconds(shape.NvPr?.Descendants(PptNs.P14 + "fade").FirstOrDefault()
                ?.Attribute("in")?.Value) ?? 0;
            if (!NumberMatcher.Matches(wantedFade, actual, parameters.FadeToleranceMs))
                differences.Add($"fade in là {actual} ms, cần {wantedFade} ms");
        }

        // The media node is matched by its target spid. If the slide has no timing or no matching
        // node, node is null, and the across-slides and loop checks below then read as off.
        XElement? node = slide.Timing?.Descendants(PptNs.P + "cMediaNode")
            .FirstOrDefault(n => n.Element(PptNs.P + "tgtEl")?.Element(PptNs.P + "spTgt")?.Attribute("spid")?.Value == spid);

        if (parameters.AcrossSlides is bool acrossSlides)
        {
            // A missing or unparsable numSld leaves 0. Only a value above 1 counts as playing
            // across slides, so numSld="1" reads as not across.
            int.TryParse(node?.Attribute("numSld")?.Value, out int numSlides);
            if ((numSlides > 1) != acrossSlides)
                differences.Add(acrossSlides ? "chưa phát xuyên các slide (Play Across Slides)"
                    : "đang phát xuyên các slide");
        }

        if (parameters.Loop is bool loop)
        {
            // Only repeatCount="indefinite" counts as looping. Any finite repeat count reads as
            // not looping.
            bool isLoop = node?.Element(PptNs.P + "cTn")?.Attribute("repeatCount")?.Value == "indefinite";
            if (isLoop != loop)
                differences.Add(loop ? "chưa lặp lại đến khi dừng"
                    : "đang đặt lặp lại đến khi dừng (Loop until Stopped)");
        }

        if (parameters.Start is MediaStart wantedStart)
        {
            MediaStart? actual = StartOf(slide.Timing, spid);
            // Click and InClickSequence both mean a click effect, so a wanted one accepts either.
            // Any other wanted start needs an exact match.
            bool matches = wantedStart is MediaStart.Click or MediaStart.InClickSequence
                ? actual is MediaStart.Click or MediaStart.InClickSequence
                : actual == wantedStart;
            if (!matches) differences.Add($"cách bắt đầu là {actual?.ToString() ?? "không có"}, cần {wantedStart}");
        }

        return CheckResult.From(differences.Count == 0, "Thiết lập phát âm thanh đúng yêu cầu.",
            "Thiết lập phát âm thanh chưa đúng: " + string.Join("; ", differences) + ".");
    }

    /// <summary>Cách bắt đầu phát của clip âm thanh, rút từ cách animation kích hoạt nó trong timeline.</summary>
    private static MediaStart? StartOf(XElement? timing, string spid)
    {
        // The clip's start comes from the first mediacall cTn whose "playFrom..." command targets
        // this spid. If no such cTn exists, the start is null and the message shows "không có".
        XElement? call = timing?.Descendants(PptNs.P + "cTn").FirstOrDefault(c =>
            c.Attribute("presetClass")?.Value == "mediacall" &&
            c.Descendants(PptNs.P + "cmd").Any(cmd => cmd.Attribute("cmd")?.Value?.StartsWith("playFrom", StringComparison.Ordinal) == true
                && cmd.Descendants(PptNs.P + "spTgt").Any(t => t.Attribute("spid")?.Value == spid)));
        if (call is null) return null;
        // Inside an interactiveSeq the trigger is a click on a shape, giving WhenClickedOn.
        // Otherwise a clickEffect node gives InClickSequence, and any other nodeType gives Automatically.
        return call.Ancestors(PptNs.P + "seq")
            .FirstOrDefault(s => s.Element(PptNs.P + "cTn")?.Attribute("nodeType")?.Value == "interactiveSeq")
            is null
            ? call.Attribute("nodeType")?.Value == "clickEffect" ? MediaStart.InClickSequence : MediaStart.Automatically
            : MediaStart.WhenClickedOn;
    }
}
