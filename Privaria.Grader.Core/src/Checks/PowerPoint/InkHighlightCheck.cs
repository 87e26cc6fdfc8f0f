/*
 * Grades a PowerPoint slide for a highlighter ink stroke drawn over a given piece of text. It
 * parses the optional expected color, then finds the target shape by its own text, falling back to
 * text stored in SmartArt data parts. Next it loads each ink shape's InkML part and inspects every
 * brush in it. A brush counts as a highlighter when its tip is rectangle, its rasterOp is maskPen,
 * or its transparency is positive. It then has to match the expected color and width within
 * tolerance, and its stroke bounds must overlap the text's bounds.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Đoán "tô sáng" chữ bằng bút: một nét vẽ highlighter (đầu bút chữ nhật, rasterOp="maskPen"
/// hoặc transparency &gt; 0), màu/độ rộng đúng, và phủ lên hình chữ. Bút mực thường không tính.
/// </summary>
[Check(ExamApp.PowerPoint, "ink_highlight_on_text")]
internal sealed class InkHighlightCheck : PptCheck<InkHighlightParameters>
{
    protected override CheckResult Grade(PptContext context, InkHighlightParameters parameters)
    {
        // A null color means any color is accepted; a color that is given but cannot be parsed
        // throws a parameter error before the slide is examined.
        var color = parameters.Color is null
            ? (Rgb?)null
            : Rgb.TryParse(parameters.Color, out var rgb)
                ? rgb
                : throw new CheckParameterException($"color '{parameters.Color}' is not an RGB hex color");

        var slide = context.Slide(parameters.Slide);
        var presentation = slide.Presentation;
        // SmartArt shapes are searched only when no shape's own text matches; that fallback is a
        // case-insensitive substring test.
        var target = slide.Shapes.FirstOrDefault(shape => TextMatcher.Contains(shape.Text, parameters.Text, SlideSelector.Loose))
                     // Một mục của SmartArt là một drawing diagram: chữ chỉ nằm trong data part,
                     // nhưng hình vẫn là một cái trên slide.
                     ?? slide.Shapes.FirstOrDefault(shape => shape.Kind == ShapeKind.SmartArt
                                                             && SmartArtText(presentation, shape).Contains(parameters.Text, StringComparison.OrdinalIgnoreCase))
                     ?? throw new CheckFailedException($"Không tìm thấy chữ \"{parameters.Text}\" trên {slide}.");
        var textBounds = ShapePosition.BoundsOf(target);
        // When no tolerance is given, width comparisons allow 0.1 cm, converted to EMU to match
        // the other width values.
        var widthTolerance = parameters.WidthTolerance?.Emu ?? Units.CentimetersToEmu(0.1);
        var strokes = slide.Shapes.Where(shape => shape.Kind == ShapeKind.Ink).ToList();
        if (strokes.Count == 0) {
            return CheckResult.Fail($"{slide} chưa có nét vẽ (ink).");
        }

        var actual = new List<string>();
        foreach (var stroke in strokes) {
            // The shape's r:id is resolved to its ink part; if the part or its XML is missing, the
            // stroke yields no brushes and adds nothing to the summary.
            var inkPart = presentation.Target(stroke.OwnerPart, stroke.Element.Attribute(PptNs.R + "id")?.Value);
            var ink = inkPart == null ? null : presentation.TryXml(inkPart)?.Root;
            foreach (var brush in ink?.Descendants(PptNs.InkMl + "brush") ?? []) {
                string? Get(string name) =>
                    brush.Elements(PptNs.InkMl + "brushProperty")
                         .FirstOrDefault(p => p.Attribute("name")?.Value == name)?
                         .Attribute("value")?.Value;

                // The brush width is read as centimetres and converted to EMU, so it compares
                // directly with the Emu parameter.
                var strokeColor = Rgb.TryParse(Get("color"), out var parsedColor) ? parsedColor : (Rgb?)null;
                var width = NumberMatcher.TryParse(Get("width"), out var centimeters)
                    ? Units.CentimetersToEmu(centimeters)
                    : (double?)null;
                var isHighlight = Get("tip") == "rectangle"
                                  || Get("rasterOp") == "maskPen"
                                  || (NumberMatcher.TryParse(Get("transparency"), out var transparency) && transparency > 0);

                // Every brush is summarized before filtering, so the failure detail lists it. For
                // example, a width of 0.5 cm is shown as 5mm, and unparsed values show "?".
                actual.Add($"{strokeColor?.ToString() ?? "?"} {(width.HasValue ? NumberMatcher.Format(Units.EmuToCentimeters(width.Value) * 10) : "?")}mm" + (isHighlight ? " highlighter" : ""));

                if (!isHighlight) {
                    continue;
                }

                // When a color is expected, a brush whose color is missing or unparseable is
                // rejected.
                if (color.HasValue && (strokeColor is not { } seen || !ColorMatcher.Matches(color.Value, seen, parameters.ColorTolerance))) {
                    continue;
                }

                if (parameters.Width is { } expectedWidth && (width is not { } seenWidth || !NumberMatcher.Matches(expectedWidth.Emu, seenWidth, widthTolerance))) {
                    continue;
                }

                // A stroke without bounds can never pass; the first brush that clears all filters
                // ends the check with a pass.
                if (stroke.Bounds is { } strokeBounds && strokeBounds.Overlaps(textBounds)) {
                    return CheckResult.Pass($"Đã tô sáng chữ \"{parameters.Text}\" bằng bút highlighter.");
                }
            }
        }

        return CheckResult.Fail($"Chưa có nét highlighter đúng màu, độ rộng phủ lên chữ \"{parameters.Text}\".", $"{parameters.Color} {parameters.Width}", string.Join("; ", actual));
    }

    // Chữ của một SmartArt nằm ở data part, nối tới qua r:dm của dgm:relIds.
    private static string SmartArtText(PresentationView presentation, PptShape shape)
    {
        // Returns an empty string when the shape has no dgm:relIds dm link or its target is
        // missing. Text runs are joined with spaces, so a word split across runs will not match.
        var dataPart = presentation.Target(shape.OwnerPart, shape.Element.Descendants(PptNs.Dgm + "relIds").FirstOrDefault()?.Attribute(PptNs.R + "dm")?.Value);
        return dataPart == null
            ? ""
            : string.Join(" ", presentation.TryXml(dataPart)?.Descendants(PptNs.A + "t").Select(t => t.Value) ?? []);
    }
}
