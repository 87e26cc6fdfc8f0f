/*
 * Checks whether a named slide layout has a placeholder of the requested type, optionally inside a
 * region of the slide and optionally below the title. It collects every placeholder whose type
 * matches, then passes if one with known bounds meets both position conditions. The feedback tells
 * a missing placeholder apart from a misplaced one and lists each candidate's type and bounds.
 */
using System;
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "layout_placeholder_present")]
internal sealed class LayoutPlaceholderPresentCheck : PptCheck<LayoutPlaceholderParameters>
{
    protected override CheckResult Grade(PptContext context, LayoutPlaceholderParameters parameters)
    {
        var presentation = context.Presentation;
        var layout = presentation.FindLayout(parameters.Layout)
            ?? throw new CheckFailedException($"Không có bố cục slide tên \"{parameters.Layout}\".");

        // Taken from the first title or ctrTitle shape; when there is none, or it has no bounds,
        // the below-title condition counts as met.
        var titleBounds = layout.Shapes.FirstOrDefault(s => s.PlaceholderType is "title" or "ctrTitle")?.Bounds;
        var candidates = layout.Shapes.Where(s => s.IsPlaceholder
            && TypeMatches(parameters.Placeholder, s.PlaceholderType)).ToList();
        // A candidate without bounds never matches; below-title lets the top edge sit up to the
        // default tolerance above the title's bottom edge.
        var match = candidates.FirstOrDefault(s => s.Bounds is { } b
            && (parameters.Region is not { } region
                || ShapePosition.InRegion(b, presentation.SlideBounds, region))
            && (!parameters.BelowTitle || titleBounds is not { } title
                || b.Y >= title.Bottom - ShapePosition.DefaultTolerance));

        var area = (parameters.Region is { } spec ? $" ở vùng {spec}" : "")
            + (parameters.BelowTitle ? " dưới tiêu đề" : "");
        var actual = candidates.Count == 0
            ? $"Bố cục \"{layout.Name}\" chưa có placeholder {parameters.Placeholder}."
            : $"Placeholder {parameters.Placeholder} của bố cục \"{layout.Name}\" chưa đặt{area}.";
        return CheckResult.From(match is not null,
            $"Bố cục \"{layout.Name}\" có placeholder {parameters.Placeholder}{area}.",
            actual, parameters.Placeholder + area,
            string.Join("; ", candidates.Select(c => $"{c.PlaceholderType} {c.Bounds}")));
    }

    // A content placeholder may be saved as "obj" where "body" is expected.
    private static bool TypeMatches(string expected, string actual) =>
        string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase)
        || expected == "body" && actual == "obj";
}
