using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Kiểm tra hiệu ứng nghệ thuật được đặt trên ảnh: tìm trong các a14:imgEffect
/// của a:blip một phần tử con tên "artistic" + tên hiệu ứng (không phân biệt hoa thường).
/// Ảnh không có blip được tính là chưa có hiệu ứng.</summary>
[Check(ExamApp.PowerPoint, "picture_artistic_effect_is")]
internal sealed class PictureArtisticEffectCheck : PptCheck<PictureArtisticEffectParameters>
{
    protected override CheckResult Grade(PptContext context, PictureArtisticEffectParameters parameters)
    {
        // The effect name is joined onto "artistic", e.g. Effect "Blur" gives "artisticBlur".
        // Element names are compared ignoring case.
        string element = "artistic" + parameters.Effect;
        var slide = context.Slide(parameters.Slide);
        var shapes = context.Shapes(slide, parameters.Shapes);
        // A shape lacking p:blipFill or a:blip counts as missing the effect.
        int missing = shapes.Count(s =>
            !(s.Element.Element(PptNs.P + "blipFill") is { } blipFill
            && blipFill.Element(PptNs.A + "blip") is { } blip
            && blip.Descendants(PptNs.A14 + "imgEffect").SelectMany(e => e.Elements()).Any(e => string.Equals(e.Name.LocalName, element, StringComparison.OrdinalIgnoreCase))));
        // With no selected shapes, missing is 0, so the check passes and reports "0/0".
        return CheckResult.From(missing == 0, "Các ảnh có hiệu ứng nghệ thuật " + parameters.Effect + ".",
            $"{missing}/{shapes.Count} ảnh chưa có hiệu ứng nghệ thuật {parameters.Effect}.",
            parameters.Effect, $"{shapes.Count - missing}/{shapes.Count}");
    }
}
