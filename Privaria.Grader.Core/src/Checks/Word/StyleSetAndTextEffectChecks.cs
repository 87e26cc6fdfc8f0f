/*
 * Two Word checks that compare a document against calibrated fingerprints loaded from named
 * calibration tables. StyleSetAppliedCheck resolves a style set by name and reduces its properties
 * to a signature against every calibrated set. It then requires the document's style properties to
 * match that signature. TextEffectMatchesCheck loads the fingerprint of one Text Effects gallery
 * item and requires each selected run to carry exactly that set of effects.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Bộ style của câu Word.</summary>
[Check(ExamApp.Word, "style_set_applied")]
public sealed class StyleSetAppliedCheck : WordCheck<StyleSetAppliedParameters>
{
    internal const string Table = "style-sets";

    internal override CheckResult Grade(WordCheckContext context, StyleSetAppliedParameters parameters)
    {
        var table = CalibrationTable.Load(ExamApp.Word, Table);
        var set = Find(table, parameters.Name);
        // The signature is derived from the chosen set's properties together with the properties
        // of every calibrated set, and only its pairs are compared below.
        var signature = StyleSetProperties.Distinguishing(set.Properties, table.Entries.Select(entry => table.Get<StyleSetFingerprint>(entry.Key).Properties));
        var actual = StyleSetProperties.Read(context.Document.Styles);
        // A property absent from the document counts as an empty string, so it mismatches any
        // non-empty expected value.
        var mismatches = signature.Where(pair => actual.GetValueOrDefault(pair.Key, "") != pair.Value).ToList();

        // Both detail strings are capped at six pairs to keep the result short.
        var expected = string.Join("; ", signature.Take(6).Select(pair => pair.Key + "=" + pair.Value));
        var received = string.Join("; ", mismatches.Take(6).Select(pair => pair.Key + "=" + actual.GetValueOrDefault(pair.Key, "")));
        var passed = mismatches.Count == 0;
        return CheckResult.From(passed,
            $"Đã áp dụng bộ style {set.Name}.",
            $"Chưa áp dụng bộ style {set.Name} ({mismatches.Count}/{signature.Count} thuộc tính khác, ví dụ {mismatches.FirstOrDefault().Key}).",
            expected,
            received);
    }

    private static StyleSetFingerprint Find(CalibrationTable table, string name)
    {
        foreach (var entry in table.Entries)
        {
            var fingerprint = table.Get<StyleSetFingerprint>(entry.Key);
            // Either the table key or the stored display name may match, and the first entry in
            // table order whose slug equals the requested slug is returned.
            if (Slug(entry.Key) == Slug(name) || Slug(fingerprint.Name) == Slug(name))
                return fingerprint;
        }
        throw new CheckParameterException("style set '" + name + "' is not calibrated; known: "
            + string.Join(", ", table.Entries.Select(entry => table.Get<StyleSetFingerprint>(entry.Key).Name)));
    }

    /// <summary>
    /// Lower-cases the text and keeps only letters and digits, so "Basic (Elegant)" and "basic
    /// elegant" both become "basicelegant".
    /// </summary>
    internal static string Slug(string text) => new(text.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
}

/// <summary>Hiệu ứng chữ: chữ đã chọn mẫu nào trong gallery Text Effects.</summary>
[Check(ExamApp.Word, "text_effect_matches")]
public sealed class TextEffectMatchesCheck : WordCheck<TextEffectMatchesParameters>
{
    internal const string Table = "text-effects";

    internal override CheckResult Grade(WordCheckContext context, TextEffectMatchesParameters parameters)
    {
        var view = context.Document;
        var reference = CalibrationTable.Load(ExamApp.Word, Table).Get<TextEffectFingerprint>($"gallery-{parameters.GalleryItem}");
        var paragraphs = parameters.Paragraph == null
            ? view.Paragraphs
            : WordLocate.Paragraphs(view, parameters.Paragraph with { IncludeTables = true });

        TextMatch? match;
        List<(WordParagraph Paragraph, XElement Run)> runs;
        if (parameters.Text is { } text)
        {
            match = new WordTextSearch(paragraphs, true).FindAll(text).FirstOrDefault();
            if (match == null)
                throw new WordTargetNotFoundException($"Không tìm thấy đoạn chữ \"{text}\".");
            // Each matched run is paired with the paragraph of its nearest enclosing w:p, which
            // the effect loop uses to read that run's properties.
            runs = match.Runs.Select(r => (view.ParagraphOf(r.Ancestors(WordNames.W + "p").First()), r)).ToList();
        }
        else
        {
            // Without a text filter, every run that has a non-blank text piece in the chosen
            // paragraphs is checked. If there are none, the loop is skipped and the check passes.
            runs = paragraphs.SelectMany(p => p.TextPieces.Where(t => t.Text.Trim().Length > 0).Select(t => (Paragraph: p, t.Run))).ToList();
        }

        var galleryName = $"gallery {parameters.GalleryItem}: {string.Join(", ", reference.Effects.Keys)}";
        foreach (var (paragraph, run) in runs)
        {
            var actual = WordFingerprints.TextEffects(paragraph.RunProperties(run));
            // The counts must also be equal, so a run that has every reference effect plus an
            // extra one still fails.
            var matches = actual.Count == reference.Effects.Count
                && reference.Effects.All(e => actual.GetValueOrDefault(e.Key) == e.Value);
            if (!matches)
                return CheckResult.Fail($"Chữ chưa có hiệu ứng mẫu {parameters.GalleryItem} của Text Effects.",
                    galleryName,
                    actual.Count == 0 ? "không có hiệu ứng" : string.Join(", ", actual.Keys));
        }
        return CheckResult.Pass($"Chữ đã có hiệu ứng mẫu {parameters.GalleryItem}.", galleryName, galleryName);
    }
}
