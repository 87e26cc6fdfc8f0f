/*
 * Checks whether a named slide layout's bullets at a given level use a picture, and optionally a
 * specific image. For each body or obj placeholder it gathers buBlip elements from the list
 * style's lvlNpPr for that level and from every paragraph whose level matches. No picture found
 * fails the check. If an image is required, each picture's embed relationship is resolved from the
 * layout part and the target's hash is compared with the resource's hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

[Check(ExamApp.PowerPoint, "layout_bullet_picture")]
internal sealed class LayoutBulletPictureCheck : PptCheck<LayoutBulletPictureParameters>
{
    protected override CheckResult Grade(PptContext context, LayoutBulletPictureParameters parameters)
    {
        // Levels are 1-based, matching the lvl1pPr to lvl9pPr style element names built below.
        if (parameters.Level is < 1 or > 9)
            throw new CheckParameterException("level must be 1 to 9");

        var presentation = context.Presentation;
        var layout = presentation.FindLayout(parameters.Layout)
            ?? throw new CheckFailedException($"Không có bố cục slide tên \"{parameters.Layout}\".");
        var level = parameters.Level;

        var pictures = layout.Shapes.Where(s => s.IsPlaceholder
                && s.PlaceholderType is "body" or "obj")
            .SelectMany(s =>
            {
                var textBody = s.Element.Element(PptNs.P + "txBody");
                // Paragraph lvl attributes are 0-based and count as 0 when absent or unparsable,
                // so level 1 matches paragraphs with no lvl and level 3 matches lvl="2"; missing
                // elements become nulls that OfType drops.
                return ((IEnumerable<XElement?>)new[]
                    {
                        textBody?.Element(PptNs.A + "lstStyle")?.Element(PptNs.A + $"lvl{level}pPr")?.Element(PptNs.A + "buBlip"),
                    })
                    .Concat(textBody?.Elements(PptNs.A + "p")
                        .Select(p => p.Element(PptNs.A + "pPr"))
                        .Where(pPr => (int.TryParse(pPr?.Attribute("lvl")?.Value, out var l) ? l : 0) == level - 1)
                            .Select(pPr => pPr?.Element(PptNs.A + "buBlip")) ?? [])
                    .OfType<XElement>()
                    .Select(b => (Shape: s, Blip: b));
            })
            .ToList();

        if (pictures.Count == 0)
            return CheckResult.Fail($"Dấu đầu dòng cấp {level} của bố cục \"{layout.Name}\" chưa dùng hình ảnh.");

        if (parameters.Image is { } expectedImage)
        {
            var expected = context.ResourceHash(expectedImage);
            // The check passes if any one picture's image part hashes equal to the expected
            // resource; a missing embed id or an unresolved target only rules that picture out.
            if (!pictures.Any(candidate =>
                presentation.Target(layout.PartName,
                        candidate.Blip.Element(PptNs.A + "blip")?.Attribute(PptNs.R + "embed")?.Value) is { } imagePart
                    && presentation.Hash(imagePart) == expected))
                return CheckResult.Fail($"Dấu đầu dòng cấp {level} của bố cục \"{layout.Name}\" dùng ảnh khác {expectedImage}.",
                    expectedImage);
        }

        return CheckResult.Pass($"Dấu đầu dòng cấp {level} của bố cục \"{layout.Name}\" dùng hình ảnh.");
    }
}
