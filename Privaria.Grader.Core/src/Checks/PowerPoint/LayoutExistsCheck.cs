/*
 * Checks whether a slide layout with the given name exists and, optionally, whether it keeps every
 * placeholder kind of a named base layout. When the layout is missing, the failure lists the names
 * of all layouts as the actual value.
 */
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "layout_exists")]
internal sealed class LayoutExistsCheck : PptCheck<LayoutExistsParameters>
{
    protected override CheckResult Grade(PptContext context, LayoutExistsParameters parameters)
    {
        var presentation = context.Presentation;
        var layout = presentation.FindLayout(parameters.Name);
        if (layout is null)
        {
            return CheckResult.Fail($"Không có bố cục slide tên \"{parameters.Name}\".",
                parameters.Name, string.Join(", ", presentation.Layouts.Select(l => l.Name)));
        }

        if (parameters.BasedOn is { } baseName)
        {
            // The found layout itself is excluded, so a layout whose name also loosely matches the
            // base name is never compared with itself.
            var baseLayout = presentation.Layouts.FirstOrDefault(l => l != layout
                && TextMatcher.Matches(baseName, l.Name, SlideSelector.Loose))
                ?? throw new CheckFailedException($"Không còn bố cục gốc \"{baseName}\" để so sánh.");

            var required = baseLayout.Shapes.Where(s => s.IsPlaceholder)
                .Select(s => PresentationView.CanonicalPlaceholder(s.PlaceholderType)).ToList();
            // Types are canonicalised on both sides before the set difference. Except also drops
            // duplicates, so each missing kind is listed once, and extra placeholders in the
            // layout never fail the check.
            var missing = required.Except(
                layout.Shapes.Where(s => s.IsPlaceholder)
                    .Select(s => PresentationView.CanonicalPlaceholder(s.PlaceholderType))).ToList();
            if (missing.Count > 0)
            {
                return CheckResult.Fail(
                    $"Bố cục \"{parameters.Name}\" không giống bố cục \"{baseName}\": thiếu placeholder {string.Join(", ", missing)}.");
            }
        }

        return CheckResult.Pass($"Có bố cục slide \"{parameters.Name}\".", parameters.Name, layout.Name);
    }
}
