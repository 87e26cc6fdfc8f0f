/*
 * Holds one section's properties and paragraph range, and derives the break type and page
 * orientation from those properties.
 */
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal sealed record WordSection(int Index, XElement Properties, int FirstParagraph, int LastParagraph) {
    /// <summary>
    /// A null type value means nextPage.
    /// </summary>
    public string BreakType => WordNames.Val(Properties.Element(WordNames.W + "type")) ?? "nextPage";
    public bool IsLandscape {
        get {
            var size = Properties.Element(WordNames.W + "pgSz");
            // Numeric width and height decide when they differ, e.g. 15840 by 12240 is landscape.
            if (Matching.NumberMatcher.TryParse(WordNames.WAttr(size, "w"), out var width) &&
                Matching.NumberMatcher.TryParse(WordNames.WAttr(size, "h"), out var height) &&
                width != height) {
                return width > height;
            }

            // Equal or unparsed sizes fall back to the orient attribute.
            return WordNames.WAttr(size, "orient") == "landscape";
        }
    }
}
