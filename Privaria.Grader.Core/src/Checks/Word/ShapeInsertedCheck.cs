/*
 * Grades whether a new shape or textbox with the requested preset geometry was inserted,
 * optionally with given text, wrap and alignment. Candidates are drawings of those kinds whose
 * first a:prstGeom prst matches the preset, ignoring case. When there is a start file, the
 * candidate count must exceed its count. Candidates are then tried in document order, and the
 * first that meets every requirement given passes. Otherwise the reason recorded for the last
 * candidate tried is reported.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Đã chèn đúng hình: loại * nội dung * wrap * căn ngang * căn dọc.</summary>
[Check(ExamApp.Word, "shape_inserted")]
public sealed class ShapeInsertedCheck : WordCheck<ShapeInsertedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, ShapeInsertedParameters parameters)
    {
        // A local function, so it captures parameters.Preset and can be handed directly to both
        // Where and Count.
        bool IsCandidate(WordDrawing d) =>
            d is { Kind: DrawingKind.Shape or DrawingKind.Textbox }
            && string.Equals(d.GraphicData?.Descendants(WordNames.A + "prstGeom").FirstOrDefault()?.Attribute("prst")?.Value, parameters.Preset,
                StringComparison.OrdinalIgnoreCase);
        var candidates = context.Document.Drawings.Where(IsCandidate).ToList();

        if (context.HasStart)
        {
            // The start file is counted the same way, so each starting shape or textbox with that
            // preset raises the bar. Example: one starting rectangle means two rectangles are
            // needed.
            var baseline = context.Start.Drawings.Count(IsCandidate);
            if (candidates.Count <= baseline)
            {
                return CheckResult.Fail($"Chưa chèn hình {parameters.Preset} mới.", parameters.Preset, "không có hình mới");
            }
        }
        // Lists only the requirements that were given, because OfType<string> drops the null
        // entries. For example, a preset of rect with text "Hi" and nothing else gives: rect,
        // "Hi".
        var want = string.Join(", ", new[]
        {
            parameters.Preset,
            parameters.Text is null ? null : $"\"{parameters.Text}\"",
            parameters.Wrap?.Let(WrapNames.Of),
            parameters.Horizontal?.ToString().ToLowerInvariant(),
            parameters.Vertical?.ToString().ToLowerInvariant()
        }.OfType<string>());

        // Covers the case with no candidates. Otherwise every loop pass overwrites it, so the
        // final message describes the last candidate.
        var lastFailure = candidates.Count == 0 ? $"chưa có hình {parameters.Preset}" : null;
        foreach (var shape in candidates)
        {
            // When there is no wp:align, such as a shape positioned by offset, this is null, never
            // equals a requested alignment, and is shown as "by coordinates".
            var alignH = shape.Element.Element(WordNames.Wp + "positionH")?.Element(WordNames.Wp + "align")?.Value;
            var alignV = shape.Element.Element(WordNames.Wp + "positionV")?.Element(WordNames.Wp + "align")?.Value;

            // Tests text, wrap, horizontal and then vertical, recording only the first mismatch
            // and skipping any requirement left unset.
            lastFailure = parameters.Text is not null && !TextMatcher.Matches(parameters.Text, shape.TextboxText, parameters)
                ? $"hình chứa \"{TextMatcher.Normalize(shape.TextboxText)}\""
                : parameters.Wrap is { } wrap && shape.Wrap != WrapNames.Of(wrap)
                    ? $"hình wrap {shape.Wrap}"
                    : parameters.Horizontal is { } h && !string.Equals(alignH, h.ToString(), StringComparison.OrdinalIgnoreCase)
                        ? $"căn ngang {alignH ?? "theo tọa độ"}"
                        : parameters.Vertical is { } v && !string.Equals(alignV, v.ToString(), StringComparison.OrdinalIgnoreCase)
                            ? $"căn dọc {alignV ?? "theo tọa độ"}"
                            : null;

            if (lastFailure is null)
            {
                return CheckResult.Pass("Đã chèn hình đúng yêu cầu.", want, want);
            }
        }

        return CheckResult.Fail($"Hình chưa đúng: {lastFailure}.", want, lastFailure);
    }
}

/// <summary>
/// Let maps the nullable Wrap inside the array initializer through ?.; being file-scoped, it is
/// visible only in this file.
/// </summary>
file static class Pipe
{
    public static TOut Let<TIn, TOut>(this TIn value, Func<TIn, TOut> f) => f(value);
}
