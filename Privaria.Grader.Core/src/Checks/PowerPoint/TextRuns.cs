/*
 * Finds the runs on a slide that hold a given text. Paragraphs are scanned in shape order, and the
 * first paragraph that yields runs wins.
 */
using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>Tìm các a:r chứa một chuỗi trên slide (ghép theo thứ tự a:t).</summary>
internal static class TextRuns
{
    public static IReadOnlyList<XElement>? Find(PptSlide slide, string text)
    {
        var normalized = TextMatcher.Normalize(text, SlideSelector.Loose);
        foreach (var paragraph in slide.Shapes.SelectMany(s => s.Element.Descendants(PptNs.A + "p")))
        {
            var runs = paragraph.Elements(PptNs.A + "r").ToList();
            var joined = string.Concat(runs.Select(r => r.Element(PptNs.A + "t")?.Value ?? ""));
            // This first tries an exact case-insensitive match on the paragraph's joined text, so
            // the covering runs can be located by offset.
            var index = joined.IndexOf(text, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                // This fallback uses a loose normalized match, which has no exact offset, so it
                // returns every non-blank run in the paragraph.
                if (TextMatcher.Contains(joined, normalized, SlideSelector.Loose))
                    return runs.Where(r => (r.Element(PptNs.A + "t")?.Value ?? "").Trim().Length > 0).ToList();
                continue;
            }
            // Các run bao phủ đoạn khớp
            var end = index + text.Length;
            var matched = new List<XElement>();
            var offset = 0;
            foreach (var run in runs)
            {
                var length = (run.Element(PptNs.A + "t")?.Value ?? "").Length;
                // A run is kept when its span overlaps the match. With runs "Hel", "lo ", "World"
                // and text "lo W", index is 3 and end is 7, so the second and third runs are kept.
                // Blank runs are never kept.
                if (offset < end && offset + length > index && (run.Element(PptNs.A + "t")?.Value ?? "").Trim().Length > 0)
                    matched.Add(run);
                offset += length;
            }
            // If only blank runs covered the match, the scan moves on to the next paragraph.
            if (matched.Count > 0)
                return matched;
        }
        return null;
    }
}
