using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.PowerPoint;

// "SmartArt layout". Compares the SmartArt diagram's layout id with the expected layout (by layout id, or by its display name via the signature table).
[Check(ExamApp.PowerPoint, "smartart_layout_is")]
sealed class SmartArtLayoutCheck : PptCheck<SmartArtLayoutParameters> {
    protected override CheckResult Grade(PptContext context, SmartArtLayoutParameters parameters) {
        // A value starting with "urn:" is taken as a layout id; any other value is looked up as a
        // display name in the smartart-layouts table.
        string layoutId = parameters.Layout.StartsWith("urn:", StringComparison.Ordinal)
            ? parameters.Layout
            : (Presets.Signature("smartart-layouts", parameters.Layout)["uniqueId"]?.GetValue<string>()
                 ?? throw new CheckErrorException($"Bảng hiệu chuẩn smartart-layouts thiếu uniqueId của '{parameters.Layout}'."));
        PptSlide slide = context.Slide(parameters.Slide);
        SmartArt smartArt = SmartArt.Find(context, slide, parameters.Shape);
        // Layout ids are compared exactly, with case sensitivity and no tolerance.
        return CheckResult.From(
            smartArt.LayoutId == layoutId,
            $"SmartArt trên {slide} dùng đúng bố cục {parameters.Layout}.",
            $"SmartArt trên {slide} dùng bố cục khác ({smartArt.LayoutId}).",
            layoutId, smartArt.LayoutId);
    }
}
