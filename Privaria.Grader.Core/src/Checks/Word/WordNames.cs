/*
 * Holds the XML namespaces, attribute helpers, graphicData URIs, relationship types and content
 * types needed to read a WordprocessingML package with LINQ to XML. Elements are named as W + "p"
 * and the like. Val, WAttr and OnOff read w:-qualified attributes and accept a null element, so
 * lookups can be chained without checks. The GraphicData constants let a:graphicData/@uri values
 * tell pictures, shapes, groups, SmartArt, charts and 3D models apart, while the relationship and
 * content types identify parts of the package.
 */
namespace Privaria.Grader.Core.Checks.Word;

using System.Xml.Linq;

// Namespaces that recur across the word/ and document.xml.rels parts.
internal static class WordNames
{
    /// <summary>
    /// The main WordprocessingML namespace; the helpers below look up every attribute in it.
    /// </summary>
    public static readonly XNamespace W =
        "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    public static readonly XNamespace W14 =
        "http://schemas.microsoft.com/office/word/2010/wordml";

    public static readonly XNamespace W15 =
        "http://schemas.microsoft.com/office/word/2012/wordml";

    public static readonly XNamespace R =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    /// <summary>
    /// Markup-compatibility elements such as mc:AlternateContent wrap content that comes with a
    /// fallback for older readers.
    /// </summary>
    public static readonly XNamespace Mc =
        "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>
    /// Covers the wp:inline and wp:anchor wrappers that place a DrawingML object inside a run.
    /// </summary>
    public static readonly XNamespace Wp =
        "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";

    public static readonly XNamespace A =
        "http://schemas.openxmlformats.org/drawingml/2006/main";

    // Legacy VML pictures and shapes (<w:pict>).
    public static readonly XNamespace V =
        "urn:schemas-microsoft-com:vml";

    public static readonly XNamespace A14 =
        "http://schemas.microsoft.com/office/drawing/2010/main";

    public static readonly XNamespace Pic =
        "http://schemas.openxmlformats.org/drawingml/2006/picture";

    public static readonly XNamespace Wps =
        "http://schemas.microsoft.com/office/word/2010/wordprocessingShape";

    public static readonly XNamespace Dgm =
        "http://schemas.openxmlformats.org/drawingml/2006/diagram";

    public static readonly XNamespace Dsp =
        "http://schemas.microsoft.com/office/drawing/2008/diagram";

    public static readonly XNamespace Am3d =
        "http://schemas.microsoft.com/office/drawing/2017/model3d";

    public static readonly XNamespace Bibliography =
        "http://schemas.openxmlformats.org/officeDocument/2006/bibliography";

    /// <summary>
    /// A null element, or one without w:val, yields null; an attribute written without the w:
    /// prefix is not found.
    /// </summary>
    public static string? Val(this XElement? element) => element?.Attribute(W + "val")?.Value;

    /// <summary>
    /// Works like Val for any attribute name, which is always looked up in the W namespace.
    /// </summary>
    public static string? WAttr(this XElement? element, string name) =>
        element?.Attribute(W + name)?.Value;

    /// <summary>
    /// Returns null when the element is absent, so a caller can tell "not set here" from "set off".
    /// </summary>
    public static bool? OnOff(this XElement? element)
    {
        if (element is null)
        {
            return null;
        }

        // For example, <w:b/> has no val, gives null and counts as on; w:val="0" gives false; any
        // other value, including "2", gives true.
        var value = Val(element);

        // A bare <w:b/> means on; so do 1, true and on. Only an explicit
        // falsey value means off.
        return value is not ("0" or "false" or "off" or "none");
    }

    // GraphicData/@uri values that distinguish the drawing shapes.
    public const string GraphicDataPicture =
        "http://schemas.openxmlformats.org/drawingml/2006/picture";

    public const string GraphicDataShape =
        "http://schemas.microsoft.com/office/word/2010/wordprocessingShape";

    /// <summary>
    /// Groups have their own URI, separate from the one for single shapes.
    /// </summary>
    public const string GraphicDataGroup =
        "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup";

    public const string GraphicDataDiagram =
        "http://schemas.openxmlformats.org/drawingml/2006/diagram";

    public const string GraphicDataChart =
        "http://schemas.openxmlformats.org/drawingml/2006/chart";

    public const string GraphicDataModel3D =
        "http://schemas.microsoft.com/office/drawing/2017/model3d";

    // Relationship types.
    private const string Rel =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

    /// <summary>
    /// Each type is the shared prefix plus a part name, so StylesRelationship ends in
    /// "relationships/styles".
    /// </summary>
    public const string StylesRelationship = Rel + "styles";
    public const string NumberingRelationship = Rel + "numbering";
    public const string SettingsRelationship = Rel + "settings";
    public const string ThemeRelationship = Rel + "theme";
    public const string HeaderRelationship = Rel + "header";
    public const string FooterRelationship = Rel + "footer";
    public const string FootnotesRelationship = Rel + "footnotes";
    public const string EndnotesRelationship = Rel + "endnotes";
    public const string CommentsRelationship = Rel + "comments";
    public const string HyperlinkRelationship = Rel + "hyperlink";
    public const string CustomXmlRelationship = Rel + "customXml";
    public const string DiagramDataRelationship = Rel + "diagramData";
    public const string DiagramColorsRelationship = Rel + "diagramColors";
    /// <summary>
    /// These three Microsoft extension types use their own prefixes, so they are written out in
    /// full.
    /// </summary>
    public const string DiagramDrawingRelationship =
        "http://schemas.microsoft.com/office/2007/relationships/diagramDrawing";
    public const string CommentsExtendedRelationship =
        "http://schemas.microsoft.com/office/2011/relationships/commentsExtended";
    public const string Model3DRelationship =
        "http://schemas.microsoft.com/office/2017/06/relationships/model3d";

    /// <summary>
    /// The main-part content type tells a document from a template, and each of those from its
    /// macro-enabled variant.
    /// </summary>
    public const string DocumentContentType =
        "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";

    public const string TemplateContentType =
        "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml";

    public const string MacroDocumentContentType =
        "application/vnd.ms-word.document.macroEnabled.main+xml";

    public const string MacroTemplateContentType =
        "application/vnd.ms-word.template.macroEnabledTemplate.main+xml";
}
