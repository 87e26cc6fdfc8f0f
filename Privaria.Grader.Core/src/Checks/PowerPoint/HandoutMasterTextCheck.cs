/*
 * Checks that the handout master's placeholder of the requested type holds the expected text. It
 * loads the handout master part's XML and reads the shapes in its shape tree. It keeps those whose
 * placeholder type equals the parameter, ignoring case, and passes if any of them matches the
 * expected text under the parameters' matching options.
 */
using System;
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "handout_master_text")]
internal sealed class HandoutMasterTextCheck : PptCheck<HandoutMasterTextParameters>
{
    protected override CheckResult Grade(PptContext context, HandoutMasterTextParameters parameters)
    {
        var presentation = context.Presentation;
        var masterPart = presentation.HandoutMasterPart;
        // A master part whose XML cannot be read gives the same failure as a missing master.
        var root = masterPart is null ? null : presentation.TryXml(masterPart)?.Root;
        if (masterPart is null || root is null)
            return CheckResult.Fail("Bản trình bày chưa có Handout Master.");

        var tree = root.Element(PptNs.P + "cSld")?.Element(PptNs.P + "spTree");
        var shapes = PptShape.Read(presentation, masterPart, tree)
            .Where(s => string.Equals(s.PlaceholderType, parameters.Placeholder, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Only the first matching shape's text is reported as the actual value, even though any
        // matching shape may pass; null means no placeholder of that type and selects the second
        // feedback message.
        var actual = shapes.Count > 0 ? shapes[0].Text : null;
        return CheckResult.From(shapes.Any(s => TextMatcher.Matches(parameters.Text, s.Text, parameters)),
            $"Handout Master có {parameters.Placeholder} là \"{parameters.Text}\".",
            actual is null ? $"Handout Master không có placeholder {parameters.Placeholder}." : $"{parameters.Placeholder} của Handout Master là \"{actual}\".",
            parameters.Text, actual);
    }
}
