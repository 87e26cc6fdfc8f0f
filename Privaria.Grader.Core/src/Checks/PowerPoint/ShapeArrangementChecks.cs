/*
 * Grades how shapes sit on one slide: whether they overlap, whether their stacking follows a
 * listed sequence, and whether they form exactly one group. Each check resolves the slide and
 * shapes through the context and turns one boolean into a CheckResult carrying expected and actual
 * strings.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Shapes do not overlap each other.</summary>
[Check(ExamApp.PowerPoint, "shapes_not_overlapping")]
internal sealed class ShapesNotOverlappingCheck : PptCheck<ShapesNotOverlappingParameters>
{
    protected override CheckResult Grade(PptContext context, ShapesNotOverlappingParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);
        IReadOnlyList<PptShape> shapes = context.Shapes(slide, parameters.Shapes);

        // When a count is given, the matched shapes must number exactly that many first, so a
        // missing shape fails here instead of passing for lack of pairs.
        if (parameters.Count is { } count && shapes.Count != count)
        {
            return CheckResult.Fail(
                $"Có {shapes.Count} {parameters.Shapes.Describe()} trên {slide}, cần {count}.",
                count.ToString(), shapes.Count.ToString());
        }

        var bounds = shapes.Select(ShapePosition.BoundsOf).ToList();
        // Each pair is tested once, a against only the shapes after it, and Any stops at the first
        // overlap; with zero or one shape there are no pairs and the check passes.
        bool overlap = bounds
            .SelectMany((a, i) => bounds.Skip(i + 1).Where(b => a.Overlaps(b)))
            .Any();

        return CheckResult.From(!overlap, "Các hình không chồng lên nhau.",
            "Các hình vẫn chồng lên nhau.", "không chồng", string.Join("; ", bounds));
    }
}

/// <summary>Top-level z-order must follow the given sequence.</summary>
[Check(ExamApp.PowerPoint, "z_order_is")]
internal sealed class ZOrderCheck : PptCheck<ZOrderParameters>
{
    protected override CheckResult Grade(PptContext context, ZOrderParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);
        // Each shape is ranked by the Order of its last ancestor, or its own when it has none, so
        // two shapes under the same ancestor get equal ranks.
        var orders = parameters.Shapes.Select(s => context.Shape(slide, s))
            .Select(s => (s.Ancestors().LastOrDefault() ?? s).Order).ToList();

        // Orders must fall strictly in the listed sequence: 5, 3, 1 passes while 5, 5 or 3, 5
        // fails; zero or one shape gives no pairs and passes.
        bool value = orders.Zip(orders.Skip(1)).All(pair => pair.First > pair.Second);
        string expect = string.Join(" > ", parameters.Shapes.Select(s => s.Describe()));
        return CheckResult.From(value, "Thứ tự lớp của các hình đúng yêu cầu.",
            "Thứ tự lớp của các hình chưa đúng yêu cầu.", expect, string.Join(", ", orders));
    }
}

/// <summary>The given shapes must be grouped into one group shape.</summary>
[Check(ExamApp.PowerPoint, "shapes_grouped")]
internal sealed class ShapesGroupedCheck : PptCheck<ShapesGroupedParameters>
{
    protected override CheckResult Grade(PptContext context, ShapesGroupedParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);
        IReadOnlyList<PptShape> members = context.Shapes(slide, parameters.Members);

        if (parameters.Count is { } count && members.Count != count)
        {
            return CheckResult.Fail(
                $"Có {members.Count} {parameters.Members.Describe()} trên {slide}, cần {count}.");
        }

        // With no member found there is no group either.
        PptShape? group = members.FirstOrDefault()?.Parent;
        // Every member must share the first member's parent, and exactly as many slide shapes may
        // have that parent, so a group holding an extra shape fails, as does a null parent.
        bool value = group is not null && members.All(m => ReferenceEquals(m.Parent, group))
                     && slide.Shapes.Count(s => ReferenceEquals(s.Parent, group)) == members.Count;

        return CheckResult.From(value, $"Đã nhóm {members.Count} hình.",
            group is null ? "Các hình chưa được nhóm." : "Nhóm không chứa đúng các hình yêu cầu.",
            members.Count.ToString(), (group is null ? 0 : slide.Shapes.Count(s => ReferenceEquals(s.Parent, group))).ToString());
    }
}
