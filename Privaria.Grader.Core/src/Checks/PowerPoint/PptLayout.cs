/*
 * Wraps one slide layout part's XML root together with the presentation it came from and the part
 * name of the master that lists it. Its display name and layout type are read straight from that
 * XML, and its shapes are parsed once and then kept.
 */
using System.Xml.Linq;



namespace Privaria.Grader.Core.Checks.PowerPoint;



/// <summary>A slide layout part — named like any titled part.</summary>

internal sealed class PptLayout

{

    private PresentationView presentation;

    private IReadOnlyList<PptShape>? shapes;



    public PptLayout(PresentationView presentation, string partName, XElement root, string? masterPart)

    {

        this.presentation = presentation;

        PartName = partName;

        Root = root;

        MasterPart = masterPart;

    }



    public string PartName { get; }



    public XElement Root { get; }



    public string? MasterPart { get; }



    public string Name => Root.Element(PptNs.P + "cSld")?.Attribute("name")?.Value ?? "";



    public string? Type => Root.Attribute("type")?.Value;



    /// <summary>
    /// Parsed on first access and cached in the field; a layout with no cSld or spTree passes null
    /// to PptShape.Read.
    /// </summary>
    public IReadOnlyList<PptShape> Shapes => shapes ??= PptShape.Read(

        presentation,

        PartName,

        Root.Element(PptNs.P + "cSld")?.Element(PptNs.P + "spTree"));

}
