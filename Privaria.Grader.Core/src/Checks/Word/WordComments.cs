/*
 * Reads a Word document's comments into WordComment records. Each record carries the normalized
 * comment text, the normalized anchor text, the paragraph holding the comment reference, and a
 * resolved flag. All joins the comments part with the commentsExtended part and with anchor text
 * gathered by one walk over the body paragraphs. Find filters that list first by the locator's
 * anchor text and then by section.
 */
using System.Xml.Linq;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

internal static class WordComments
{
    public static IReadOnlyList<WordComment> All(WordDocumentView view)
    {
        var commentsPart = view.ReadRelated(WordNames.CommentsRelationship);
        var comments = commentsPart?.Root?.Elements(WordNames.W + "comment").ToList() ?? [];
        // commentsExtended (Word 2012+) lưu trạng thái resolved theo paraId đoạn cuối bình luận.
        var extendedPart = view.ReadRelated(WordNames.CommentsExtendedRelationship);
        // A missing commentsExtended part or a commentEx without a paraId leaves comments
        // unresolved, and done counts only when it is "1" or "true".
        var done = extendedPart?.Root?.Elements(WordNames.W15 + "commentEx")
            .Where(e => e.Attribute(WordNames.W15 + "paraId") != null)
            .ToDictionary(
                e => e.Attribute(WordNames.W15 + "paraId")!.Value,
                e => e.Attribute(WordNames.W15 + "done")?.Value is "1" or "true",
                StringComparer.OrdinalIgnoreCase) ?? [];
        var anchors = AnchorTexts(view, out var referenceParagraphs);
        return comments.Select(comment =>
        {
            var id = WordNames.WAttr(comment, "id") ?? "";
            // Resolution is keyed by the paraId of the comment's last paragraph, so a comment with
            // no paragraphs or no w14 paraId is reported unresolved.
            var lastParagraph = comment.Elements(WordNames.W + "p").LastOrDefault();
            var paraId = lastParagraph?.Attribute(WordNames.W14 + "paraId")?.Value;
            return new WordComment(
                id,
                TextMatcher.Normalize(WordText.Of(comment)),
                TextMatcher.Normalize(anchors.GetValueOrDefault(id, "")),
                referenceParagraphs.GetValueOrDefault(id),
                paraId != null && done.GetValueOrDefault(paraId));
        }).ToList();
    }

    public static IReadOnlyList<WordComment> Find(WordDocumentView view, CommentLocator locator)
    {
        IEnumerable<WordComment> comments = All(view);
        // Anchor matching works both ways: the comment's anchor may contain the locator text, or
        // the locator text may contain the anchor, the latter only for non-empty anchors.
        if (locator.AnchorText is { } anchor)
            comments = comments.Where(c => WordLocate.Contains(c.AnchorText, anchor) ||
                                          (WordLocate.Contains(anchor, c.AnchorText) && c.AnchorText.Length > 0));
        if (locator.Section is { } section)
        {
            var scope = WordLocate.SectionParagraphs(view, section).ToHashSet();
            // When a section is given, comments whose reference paragraph was not found are
            // dropped.
            comments = comments.Where(c => c.Paragraph != null && scope.Contains(c.Paragraph));
        }
        return comments.ToList();
    }

    /// <summary>
    /// Ghép văn bản đoạn neo cho bình luận. Phạm vi neo kéo dài qua nhiều đoạn được
    /// ghép lại, các đoạn ngăn cách bằng khoảng trắng — đoạn bình luận ghi nhận là nơi có tham
    /// chiếu <c>commentReference</c>.
    /// </summary>
    private static Dictionary<string, string> AnchorTexts(WordDocumentView view, out Dictionary<string, WordParagraph> referenceParagraphs)
    {
        var builders = new Dictionary<string, System.Text.StringBuilder>();
        var inside = new HashSet<string>();
        referenceParagraphs = [];
        foreach (var paragraph in view.Paragraphs)
        {
            foreach (var element in WordFields.Walk(paragraph.Element))
            {
                var id = WordNames.WAttr(element, "id");
                if (element.Name == WordNames.W + "commentRangeStart" && id != null)
                {
                    // The ids in inside are the ranges currently open. TryAdd keeps the existing
                    // builder when the same id starts again, so its text keeps accumulating.
                    inside.Add(id);
                    builders.TryAdd(id, new System.Text.StringBuilder());
                }
                else if (element.Name == WordNames.W + "commentRangeEnd" && id != null)
                {
                    inside.Remove(id);
                }
                else if (element.Name == WordNames.W + "commentReference" && id != null)
                {
                    referenceParagraphs.TryAdd(id, paragraph);
                }
                else if (element.Name == WordNames.W + "t" && inside.Count > 0)
                {
                    // Each text run is appended to every open range, so nested or overlapping
                    // comments each receive the shared text.
                    foreach (var open in inside)
                        builders[open].Append(element.Value);
                }
            }
            // A range still open at paragraph end gets a space, so a range over "Hello" then
            // "World" yields "Hello World". A range that closes within one paragraph gets no
            // space.
            foreach (var open in inside)
                builders[open].Append(' ');
        }
        return builders.ToDictionary(t => t.Key, t => t.Value.ToString());
    }
}
