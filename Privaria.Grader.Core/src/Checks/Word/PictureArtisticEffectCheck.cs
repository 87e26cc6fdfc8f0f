/*
 * Grades whether the target picture has the named artistic effect. It gathers every child element
 * of each a14:imgEffect under the drawing's graphic data and compares the requested effect name
 * with them, ignoring case.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Ảnh có hiệu ứng nghệ thuật - đọc các phần tử con của a14:imgEffect (a14:artisticX).</summary>
[Check(ExamApp.Word, "picture_artistic_effect")]
public sealed class PictureArtisticEffectCheck : WordCheck<PictureArtisticEffectParameters>
{
    internal override CheckResult Grade(WordCheckContext context, PictureArtisticEffectParameters parameters)
    {
        var graphic = WordLocate.Drawing(context.Document, parameters.Target).GraphicData;
        // Drops the "artistic" prefix, so an element named artisticBlur yields Blur, while
        // unprefixed children keep their full local name. A null GraphicData gives an empty list.
        var effects = graphic?.Descendants(WordNames.A14 + "imgEffect").SelectMany(e => e.Elements())
            .Select(e => e.Name.LocalName.StartsWith("artistic", StringComparison.Ordinal) ? e.Name.LocalName["artistic".Length..] : e.Name.LocalName)
            .ToList() ?? [];

        // An empty list is reported as the "none" text in the actual value.
        var actual = effects.Count == 0 ? "không có" : string.Join(", ", effects);
        return CheckResult.From(effects.Any(e => string.Equals(e, parameters.Effect, StringComparison.OrdinalIgnoreCase)),
            $"Ảnh đã có hiệu ứng {parameters.Effect}.", $"Ảnh chưa có hiệu ứng {parameters.Effect}.", parameters.Effect, actual);
    }
}
