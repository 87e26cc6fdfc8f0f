/*
 * Lists a Word document's body paragraphs in order through the Open XML SDK, dropping those in
 * textbox content or in markup-compatibility Fallback branches, and counts them for a file on
 * disk.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Privaria.Office.Windows.Live;

public static class WordBodyParagraphs
{
    private const string WordNamespace =
        "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private const string MarkupCompatibilityNamespace =
        "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>Body paragraphs in document order, outside nested textboxes and
    /// excluding Markup Compatibility Fallback alternatives.</summary>
    public static IReadOnlyList<Paragraph> InOrder(Body body)
    {
        ArgumentNullException.ThrowIfNull(body);
        var paragraphs = new List<Paragraph>();
        // Descendants walks depth-first, so table paragraphs keep document order, and the whole
        // ancestor chain is checked, so an excluded container at any depth drops the paragraph.
        paragraphs.AddRange(body.Descendants<Paragraph>().Where(p =>
            !p.Ancestors().Any(IsExcludedContainer)));
        return paragraphs;
    }

    public static int Count(string docxPath)
    {
        using WordprocessingDocument document = WordprocessingDocument.Open(docxPath, false);
        Body? body = document.MainDocumentPart?.Document?.Body;
        if (body is null)
            throw new InvalidDataException(docxPath + " has no document body");
        return InOrder(body).Count;
    }

    /// <summary>
    /// A Fallback repeats content offered by its sibling Choice, so keeping only the Choice avoids
    /// counting those paragraphs twice.
    /// </summary>
    private static bool IsExcludedContainer(OpenXmlElement element) =>
        (element.LocalName == "txbxContent" && element.NamespaceUri == WordNamespace)
        || (element.LocalName == "Fallback"
            && element.NamespaceUri == MarkupCompatibilityNamespace);
}
