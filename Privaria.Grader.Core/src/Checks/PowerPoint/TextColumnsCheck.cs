/*
 * Reads the column count from the shape's text body properties and compares it with the expected
 * number. A missing body, attribute or unparsable value counts as one column, so a shape with no
 * numCol passes when Columns is 1.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Cột chữ (a:bodyPr numCol) của shape.</summary>
[Check(ExamApp.PowerPoint, "text_columns_equals")]
internal sealed class TextColumnsCheck : PptCheck<TextColumnsParameters>
{
    protected override CheckResult Grade(PptContext context, TextColumnsParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var shape = context.Shape(slide, parameters.Shape);
        var bodyPr = shape.Element.Element(PptNs.P + "txBody")?.Element(PptNs.A + "bodyPr");
        var columns = bodyPr?.Attribute("numCol")?.Value is { } raw && int.TryParse(raw, out var count) ? count : 1;
        return CheckResult.From(columns == parameters.Columns,
            $"Văn bản chia {parameters.Columns} cột.", $"Văn bản đang chia {columns} cột, cần {parameters.Columns}.",
            parameters.Columns.ToString(), columns.ToString());
    }
}
