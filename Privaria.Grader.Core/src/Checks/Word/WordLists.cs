using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>List-numbering resolution shared by the list checks.</summary>
internal static class WordLists
{
    /// <summary>The displayed numbers of the given list paragraphs, in document order.</summary>
    public static IReadOnlyList<int> Numbers(
        WordDocumentView view, IEnumerable<WordParagraph> paragraphs)
    {
        // Numbers are resolved over all paragraphs of the document, because a displayed number
        // depends on the list items before it, even those outside the selection.
        IReadOnlyDictionary<WordParagraph, int> displayed = view.Numbering.DisplayedNumbers(view.Paragraphs);
        var numbers = new List<int>();
        numbers.AddRange(paragraphs
            .Where(p => p.List is { Definition.IsBullet: false } && displayed.ContainsKey(p))
            .Select(p => displayed[p]));
        return numbers;
    }

    /// <summary>
    /// The indentation of a paragraph through its property chain: the left (or start)
    /// indent, and the hanging indent of the first container that sets one, where a
    /// first-line indent counts as a negative hanging indent.
    /// </summary>
    public static (double Indent, double Hanging) Indent(WordParagraph paragraph)
    {
        PropertyChain properties = paragraph.Properties;
        // The left attribute wins over start, and a missing or unparsable value reads as 0.
        double left = Number(properties.Attribute(WordNames.W + "ind", WordNames.W + "left")
                             ?? properties.Attribute(WordNames.W + "ind", WordNames.W + "start"));
        // The hanging indent comes from the first container that sets either attribute, so a
        // closer firstLine hides a hanging value set further up the chain.
        XElement? indentation = properties.Containers
            .Select(c => c.Element(WordNames.W + "ind"))
            .FirstOrDefault(i => i?.Attribute(WordNames.W + "hanging") is not null
                                 || i?.Attribute(WordNames.W + "firstLine") is not null);
        // A first-line indent of 360 gives a hanging value of -360. With neither attribute set,
        // the hanging value is 0.
        double hanging = WordNames.WAttr(indentation, "hanging") is { } h
            ? Number(h)
            : -Number(WordNames.WAttr(indentation, "firstLine"));
        return (left, hanging);
    }

    private static double Number(string? text) =>
        NumberMatcher.TryParse(text, out double value) ? value : 0;
}
