using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using System.Text.Json.Nodes;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Kiểm tra kiểu ảnh của các ảnh trên slide bằng cách so thuộc tính shape
/// với chữ ký XML của kiểu đã chọn; báo các điểm khác biệt.</summary>
[Check(ExamApp.PowerPoint, "picture_style_matches")]
internal sealed class PictureStyleCheck : PptCheck<PictureStyleParameters>
{
    protected override CheckResult Grade(PptContext context, PictureStyleParameters parameters)
    {
        JsonObject signature = Presets.Signature("picture-styles", parameters.Style);
        var slide = context.Slide(parameters.Slide);
        // Only shapes with at least one difference from the preset signature are kept. The count
        // is therefore the number of failing pictures, not the number of differences.
        var failing = context.Shapes(slide, parameters.Shapes)
            .Select(s => (Shape: s, Diffs: XmlSignature.Differences(s.ShapeProperties, signature)))
            .Where(x => x.Diffs.Count > 0)
            .ToList();
        bool ok = failing.Count == 0;
        string because = $"Các ảnh đã áp kiểu {parameters.Style}.";
        // The reason lists at most 3 differences and the actual value at most 5, taken across all
        // failing shapes in order.
        string reason = $"{failing.Count} ảnh chưa áp kiểu {parameters.Style}"
            + $" ({string.Join("; ", failing.SelectMany(x => x.Diffs).Take(3))}).";
        return CheckResult.From(ok, because, reason, parameters.Style,
            failing.Count == 0 ? parameters.Style : string.Join("; ", failing.SelectMany(x => x.Diffs).Take(5)));
    }
}
