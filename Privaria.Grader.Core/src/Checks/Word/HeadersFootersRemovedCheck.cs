/*
 * Passes only when every header and footer part the document references has no non-whitespace text
 * and no drawing, pict or object element. Each distinct kind-and-path pair is read once. Parts
 * whose XML cannot be read, or that have no root, are skipped rather than counted. Each offending
 * part adds one Vietnamese description, and the result passes only when that list stays empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "headers_footers_removed")]
public sealed class HeadersFootersRemovedCheck : WordCheck<NoParameters>
{
    internal override CheckResult Grade(WordCheckContext context, NoParameters parameters)
    {
        WordDocumentView word = context.Document;

        var problems = new List<string>();
        // Distinct collapses repeated references to the same part under the same kind, so such a
        // part is reported once.
        IEnumerable<(string kind, string path)> parts = word.HeaderFooterParts().Select(h => (h.Kind, h.Part)).Distinct();
        foreach ((string kind, string path) part in parts)
        {
            XElement? root = word.Package.TryReadXml(part.path)?.Root;
            if (root is null) continue;

            string text = WordText.Of(root).Trim();
            bool picture = root.Descendants().Any(e => e.Name == WordNames.W + "drawing" || e.Name == WordNames.W + "pict" || e.Name == WordNames.W + "object");

            if (text.Length > 0 || picture)
            {
                // Any kind other than "header" is labelled as a footer.
                string kind = part.kind == "header" ? "đầu trang" : "chân trang";
                // Text longer than 40 characters is cut to its first 40 plus an ellipsis. A
                // 50-character header shows 40 characters and "…". A part flagged only for a
                // picture gets the image/watermark note instead.
                string sample = text.Length > 0 ? $" (\"{(text.Length > 40 ? text[..40] + "…" : text)}\")" : " (hình/watermark)";
                problems.Add($"{kind} {Path.GetFileName(part.path)}{sample}");
            }
        }

        // On failure the actual value lists every offending part, joined by "; ".
        return CheckResult.From(problems.Count == 0,
            "Đã xóa hết đầu trang, chân trang và watermark.",
            $"Vẫn còn nội dung ở {string.Join("; ", problems)}.",
            "không còn", problems.Count == 0 ? "không còn" : string.Join("; ", problems));
    }
}
