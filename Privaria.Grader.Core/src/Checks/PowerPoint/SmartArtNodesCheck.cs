/*
 * Grades a SmartArt diagram by comparing its node texts, in order, with the expected list using
 * loose text matching. When replacesText is set, it also fails if any other shape on the slide
 * still holds one of those texts.
 */
using System.Collections.Generic;
using System.Linq;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.PowerPoint;

// "SmartArt node equals". The nodes spell the node texts in order; with `replacesText` also checks the old list (a plain text frame) is gone.
[Check(ExamApp.PowerPoint, "smartart_nodes_equal")]
sealed class SmartArtNodesCheck : PptCheck<SmartArtNodesParameters> {
    protected override CheckResult Grade(PptContext context, SmartArtNodesParameters parameters) {
        PptSlide slide = context.Slide(parameters.Slide);
        SmartArt smartArt = SmartArt.Find(context, slide, parameters.Shape);
        // The joined strings are only for messages and results; matching below works on the lists
        // themselves.
        string expected = string.Join(" | ", parameters.Nodes);
        string actual = string.Join(" | ", smartArt.Nodes);
        // The count is compared first because Zip stops at the shorter list: expecting three nodes
        // but finding two would otherwise pass on the two pairs.
        if (smartArt.Nodes.Count != parameters.Nodes.Count ||
            !parameters.Nodes.Zip(smartArt.Nodes).All(p => TextMatcher.Matches(p.First, p.Second, SlideSelector.Loose))) {
            return CheckResult.Fail($"Các nút SmartArt trên {slide} là {actual}, cần {expected}.", expected, actual);
        }
        if (parameters.ReplacesText) {
            // The SmartArt's own shape is excluded, since it contains every node text.
            List<PptShape> leftover = slide.Shapes.Where(s => s != smartArt.Shape && parameters.Nodes.Any(n => TextMatcher.Contains(s.Text, n, SlideSelector.Loose))).ToList();
            if (leftover.Count > 0) return CheckResult.Fail($"Danh sách cũ vẫn còn trên {slide} ({leftover[0]}).", expected, actual);
        }
        return CheckResult.Pass($"Các nút SmartArt trên {slide} đúng thứ tự.", expected, actual);
    }
}
