using System.Xml.Linq;



namespace Privaria.Grader.Core.Checks.PowerPoint;



/// <summary>One slide part.</summary>

internal sealed class PptSlide

{

    /// <summary>
    /// Shapes are read once on first access, so Text and Title reuse the same list.
    /// </summary>
    private IReadOnlyList<PptShape>? shapes;



    public PptSlide(PresentationView presentation, int index, uint id, string partName, XElement root, PptLayout? layout)

    {

        Presentation = presentation;

        Index = index;

        // Id is 0 when the sldId attribute was missing or could not be parsed.
        Id = id;

        PartName = partName;

        Root = root;

        // Layout is null when the slide's layout could not be matched to a listed layout.
        Layout = layout;

    }



    public PresentationView Presentation { get; }



    /// <summary>1-based position in the deck.</summary>

    public int Index { get; }



    /// <summary>The sldId the presentation uses — the page identity the artifact must keep.</summary>

    public uint Id { get; }



    public string PartName { get; }



    public XElement Root { get; }



    public PptLayout? Layout { get; }



    public bool Hidden

    {

        get

        {

            string? show = Root.Attribute("show")?.Value;

            // Only "0" or "false" hide a slide. A missing show attribute leaves the slide visible.
            return show is "0" or "false";

        }

    }



    public IReadOnlyList<PptShape> Shapes => shapes ??= PptShape.Read(

        Presentation,

        PartName,

        Root.Element(PptNs.P + "cSld")?.Element(PptNs.P + "spTree"));



    /// <summary>All shape text, paragraphs separated by newlines.</summary>

    public string Text => string.Join("\n", Shapes.Select(s => s.Text).Where(t => t.Length > 0));



    /// <summary>The title placeholder's text (empty if none).</summary>

    public string Title => Shapes.FirstOrDefault(s => s.PlaceholderType is "title" or "ctrTitle")?.Text ?? "";



    /// <summary>The transition, wherever mc:AlternateContent hides it.</summary>

    public XElement? Transition => Markup.Resolve(Root.Elements())

        .FirstOrDefault(e => e.Name == PptNs.P + "transition");



    /// <summary>
    /// Unlike Transition, this reads only a direct child and does not resolve mc:AlternateContent.
    /// </summary>
    public XElement? Timing => Root.Element(PptNs.P + "timing");



    public override string ToString() => $"slide {Index}";

}
