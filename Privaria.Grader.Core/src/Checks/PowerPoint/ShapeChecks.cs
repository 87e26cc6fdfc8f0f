using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Hình có kích thước khớp giá trị yêu cầu. Chiều không cho sẽ bỏ qua, trừ khi có hình
/// mẫu để lấy kích thước theo.
/// </summary>
[Check(ExamApp.PowerPoint, "shape_size_equals")]
internal sealed class ShapeSizeCheck : PptCheck<ShapeSizeParameters>
{
    protected override CheckResult Grade(PptContext context, ShapeSizeParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var box = ShapePosition.BoundsOf(context.Shape(slide, parameters.Shape));
        var tolerance = ShapePosition.Tolerance(parameters.Tolerance);

        double? width = parameters.Width?.Emu;
        double? height = parameters.Height?.Emu;

        if (parameters.SameAs is { } other)
        {
            var reference = ShapePosition.BoundsOf(context.Shape(slide, other));
            // An explicit Width or Height wins. Only a dimension left unset is copied from the
            // SameAs shape.
            width ??= reference.Width;
            height ??= reference.Height;
        }

        // An unset dimension matches any size, so with neither dimension set nor SameAs given the
        // check always passes.
        var passed = (width is not { } w || NumberMatcher.Matches(w, box.Width, tolerance))
                  && (height is not { } h || NumberMatcher.Matches(h, box.Height, tolerance));

        // The "*" marks a dimension that was not checked.
        var expected = $"{(width is not { } ew ? "*" : PptText.Inches(ew))}"
                     + $" × {(height is not { } eh ? "*" : PptText.Inches(eh))}";
        var actual = $"{PptText.Inches(box.Width)} × {PptText.Inches(box.Height)}";

        return CheckResult.From(passed,
            $"Kích thước của {parameters.Shape.Describe()} đúng yêu cầu.",
            $"Kích thước của {parameters.Shape.Describe()} là {actual}, cần {expected}.",
            expected, actual);
    }
}

/// <summary>
/// Hình nằm đúng một vùng của slide, hoặc ở một phía so với hình khác (trong dung sai).
/// </summary>
[Check(ExamApp.PowerPoint, "shape_position")]
internal sealed class ShapePositionCheck : PptCheck<ShapePositionParameters>
{
    protected override CheckResult Grade(PptContext context, ShapePositionParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var box = ShapePosition.BoundsOf(context.Shape(slide, parameters.Shape));
        var tolerance = ShapePosition.Tolerance(parameters.Tolerance);
        var name = parameters.Shape.Describe();

        if (parameters.Mode == PositionMode.Region)
        {
            // Region mode requires Region. Without it, Value throws.
            var region = parameters.Region!.Value;
            var inside = ShapePosition.InRegion(box, slide.Presentation.SlideBounds, region);
            return CheckResult.From(inside,
                $"{name} nằm ở vùng {region} của slide.",
                $"{name} chưa nằm ở vùng {region} của slide.",
                region.ToString(), box.ToString());
        }

        // Every mode other than Region requires a Reference shape.
        var reference = ShapePosition.BoundsOf(context.Shape(slide, parameters.Reference!));
        var other = parameters.Reference!.Describe();

        // Each side test compares one edge of each box, so a shape that overlaps the reference by
        // up to the tolerance still passes. For example, with reference.Right = 100 and a
        // tolerance of 5, a box with X = 96 counts as right of it.
        var (passed, side) = parameters.Mode switch
        {
            PositionMode.RightOf => (box.X >= reference.Right - tolerance, "bên phải"),
            PositionMode.LeftOf => (box.Right <= reference.X + tolerance, "bên trái"),
            PositionMode.Below => (box.Y >= reference.Bottom - tolerance, "bên dưới"),
            PositionMode.Above => (box.Bottom <= reference.Y + tolerance, "bên trên"),
            PositionMode.Inside => (reference.Contains(box, tolerance), "bên trong"),
            _ => (false, parameters.Mode.ToString()),
        };

        return CheckResult.From(passed,
            $"{name} nằm {side} {other}.",
            $"{name} chưa nằm {side} {other}.",
            $"{side} {reference}", box.ToString());
    }
}

/// <summary>
/// Các hình căn thẳng một cạnh, trong dung sai. Có thể yêu cầu thêm rằng vị trí ở trục
/// kia không đổi so với tệp gốc.
/// </summary>
[Check(ExamApp.PowerPoint, "shapes_aligned")]
internal sealed class ShapesAlignedCheck : PptCheck<ShapesAlignedParameters>
{
    protected override CheckResult Grade(PptContext context, ShapesAlignedParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var boxes = parameters.Shapes
            .Select(s => ShapePosition.BoundsOf(context.Shape(slide, s))).ToList();
        var tolerance = ShapePosition.Tolerance(parameters.Tolerance);

        var edges = boxes.Select(b => EdgeOf(b, parameters.Edge)).ToList();
        // Spread is the largest edge minus the smallest. Edges of 1.00, 1.02 and 1.04 give 0.04.
        // Max throws on an empty shape list.
        var spread = edges.Max() - edges.Min();
        var actual = string.Join(", ", edges.Select(PptText.Inches));

        // Alignment is judged before the other axis, so a shift is only reported once the edges
        // line up.
        if (spread > tolerance)
        {
            return CheckResult.Fail(
                $"Các hình chưa căn thẳng cạnh {parameters.Edge}: {actual}.",
                parameters.Edge.ToString(), actual);
        }

        if (parameters.KeepOtherAxis)
        {
            // Căn thẳng một cạnh không được kéo hình ra khỏi chỗ nó đã đứng. Mỗi hình được
            // tìm lại trong tệp gốc bằng chính bộ chọn của nó để đối chiếu.
            var original = parameters.Slide.Resolve(context.Start);
            // Aligning on Top or Bottom may only move a shape vertically, so its X must stay.
            // Aligning on Left or Right means Y must stay.
            var horizontal = parameters.Edge is Edge.Top or Edge.Bottom;

            for (var i = 0; i < parameters.Shapes.Count; i++)
            {
                // Only the first match in the original file is used. A shape missing there is a
                // grading error, not a fail.
                var start = parameters.Shapes[i].Select(original.Shapes, context.ResourceHash)
                    .FirstOrDefault()?.Bounds
                    ?? throw new CheckErrorException(
                        $"Không tìm thấy {parameters.Shapes[i].Describe()} trong tệp đề gốc để so sánh.");

                var (current, reference) = horizontal
                    ? (boxes[i].X, start.X)
                    : (boxes[i].Y, start.Y);

                // The first shape that moved ends the check, and later shapes are not reported.
                if (!NumberMatcher.Matches(reference, current, tolerance))
                {
                    return CheckResult.Fail(
                        $"{parameters.Shapes[i].Describe()} đã bị dời "
                        + (horizontal ? "theo chiều ngang" : "theo chiều dọc") + ".",
                        PptText.Inches(reference), PptText.Inches(current));
                }
            }
        }

        return CheckResult.Pass(
            $"Các hình đã căn thẳng cạnh {parameters.Edge}.",
            parameters.Edge.ToString(), actual);
    }

    /// <summary>
    /// The default arm covers Bottom and any other Edge value.
    /// </summary>
    private static double EdgeOf(Rect r, Edge edge) => edge switch
    {
        Edge.Left => r.X,
        Edge.Right => r.Right,
        Edge.Top => r.Y,
        _ => r.Bottom,
    };
}
