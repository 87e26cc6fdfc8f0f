/*
 * Loads a presentation package's main part and builds the deck model from it: slide and notes
 * sizes, the layouts of every readable master, the slides in sldIdLst order, the sections from the
 * p14 extension, and the handout master, notes master and presProps targets. Part XML, SHA-256
 * hashes and theme colours are cached per part name without regard to case, so repeated lookups
 * reuse the first result. Of and StartOf keep one view per document path in the context's
 * Documents map. Theme and InheritedBounds walk relationships from a slide up to its layout and
 * master.
 */
using System.Globalization;

using System.Xml.Linq;

using Privaria.Grader.Core.Matching;

using Privaria.Grader.Core.Opc;



namespace Privaria.Grader.Core.Checks.PowerPoint;



/// <summary>The deck: part view, geometry, layouts and the section list. Memoized per document.</summary>

internal sealed class PresentationView

{

    /// <summary>
    /// Stores whatever TryReadXml returned, null included, so a missing part is answered from here
    /// on later calls.
    /// </summary>
    private readonly Dictionary<string, XDocument> parts = new(StringComparer.OrdinalIgnoreCase);

    private readonly Dictionary<string, string> hashes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Keyed by the part asked about, not by the theme part, so a slide and its layout get separate
    /// entries.
    /// </summary>
    private readonly Dictionary<string, ThemeColors> themes = new(StringComparer.OrdinalIgnoreCase);



    public PresentationView(OpcPackageReader package)

    {

        Package = package;

        PartName = package.MainPartName;

        // Both a missing part and an empty document throw, so every later member can rely on Root.
        Root = Xml(PartName).Root ?? throw new DocumentReadException(package.FilePath, "presentation.xml is empty");



        XElement? size = Root.Element(PptNs.P + "sldSz");

        // Emu gives null for a missing or unparsable attribute; the defaults are 13.333 by 7.5
        // inches at 914400 EMU per inch.
        SlideWidth = Emu(size?.Attribute("cx")) ?? 12192000;

        SlideHeight = Emu(size?.Attribute("cy")) ?? 6858000;

        XElement? noteSize = Root.Element(PptNs.P + "notesSz");

        // Without notesSz the notes page is the slide size turned on its side: with the defaults,
        // 6858000 wide by 12192000 high.
        NotesWidth = Emu(noteSize?.Attribute("cx")) ?? SlideHeight;

        NotesHeight = Emu(noteSize?.Attribute("cy")) ?? SlideWidth;



        // Layouts must exist before ReadSlides runs, because each slide is paired with an
        // already-read layout by part name.
        Layouts = ReadLayouts();

        Slides = ReadSlides();

        Sections = ReadSections();

        HandoutMasterPart = FirstTarget(Root.Element(PptNs.P + "handoutMasterIdLst")?.Element(PptNs.P + "handoutMasterId"));

        NotesMasterPart = FirstTarget(Root.Element(PptNs.P + "notesMasterIdLst")?.Element(PptNs.P + "notesMasterId"));

        // Found by relationship type on the main part, since presProps has no id list of its own.
        PresPropsPart = package.RelatedParts(PartName, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/presProps").FirstOrDefault();

    }



    public OpcPackageReader Package { get; }



    public string PartName { get; }



    public XElement Root { get; }



    public long SlideWidth { get; }

    public long SlideHeight { get; }

    public long NotesWidth { get; }

    public long NotesHeight { get; }



    public IReadOnlyList<PptSlide> Slides { get; }



    public IReadOnlyList<PptSection> Sections { get; }



    public IReadOnlyList<PptLayout> Layouts { get; }



    public string? HandoutMasterPart { get; }



    public string? NotesMasterPart { get; }



    public string? PresPropsPart { get; }



    /// <summary>Slide coordinate space: origin top/left, x-right, y-down, EMU.</summary>

    public Rect SlideBounds => new(0, 0, SlideWidth, SlideHeight);



    /// <summary>
    /// Keyed by document path, so later calls with the same path reuse the view and its caches.
    /// </summary>
    public static PresentationView Of(CheckContext context) =>

        context.Documents.GetOrAdd(context.DocumentPath, _ => new PresentationView(context.Package));



    /// <summary>The skeleton deck's own view — for artifact-identity checks.</summary>

    public static PresentationView StartOf(CheckContext context)

    {

        // Cached under StartPath, which keeps the skeleton's view apart from the submitted deck's
        // as long as the two paths differ.
        OpcPackageReader package = context.StartPackage;

        return context.Documents.GetOrAdd(context.StartPath, _ => new PresentationView(package));

    }



    public XDocument? TryXml(string partName)

    {

        if (!parts.TryGetValue(partName, out XDocument? document))

        {

            document = Package.TryReadXml(partName);

            parts[partName] = document;

        }



        return document;

    }



    public XDocument Xml(string partName) =>

        TryXml(partName) ?? throw new DocumentReadException(Package.FilePath, $"part {partName} not found");



    public string Hash(string partName)

    {

        if (!hashes.TryGetValue(partName, out string? hash))

        {

            hash = Package.Sha256(partName);

            hashes[partName] = hash;

        }



        return hash;

    }



    /// <summary>
    /// A null id skips the lookup; otherwise the first relationship of the source part with that id
    /// wins.
    /// </summary>
    public OpcRelationship? Relationship(string sourcePart, string? id) =>

        id is null ? null : Package.Relationships(sourcePart).FirstOrDefault(r => r.Id == id);



    /// <summary>Target part of a relationship, or <c>null</c> when absent or external.</summary>

    public string? Target(string sourcePart, string? id)

    {

        OpcRelationship? relationship = Relationship(sourcePart, id);

        // External relationships count as absent, so callers only ever get parts inside the
        // package.
        return relationship is null || relationship.IsExternal ? null : relationship.TargetPart;

    }



    /// <summary>The first layout whose name matches (case-insensitive unless options say otherwise).</summary>

    public PptLayout? FindLayout(string name, TextMatchOptions? options = null) =>

        Layouts.FirstOrDefault(l => TextMatcher.Matches(name, l.Name, options ?? new TextMatchOptions { IgnoreCase = true }));



    /// <summary>The theme of the part, resolved through its rels (slide → layout → master → theme).</summary>

    public ThemeColors Theme(string partName)

    {

        if (themes.TryGetValue(partName, out ThemeColors? cached))

        {

            return cached;

        }



        // A slide has no theme rel of its own; walk to the layout and then the master.

        string current = partName;

        // At most two hops. Each hop prefers a slideLayout relationship over a slideMaster one, so
        // a slide without a theme goes to its layout on the first pass and, if the layout has none
        // either, to its master on the second.
        for (int i = 0; i < 2 && !Package.RelatedParts(current, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme").Any(); i++)

        {

            string? next = Package.RelatedParts(current, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideLayout").FirstOrDefault()

                ?? Package.RelatedParts(current, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideMaster").FirstOrDefault();

            if (next is null)

            {

                // No parent to climb to; the theme lookup below then runs on a part without a
                // theme relationship.
                break;

            }



            current = next;

        }



        string? themePart = Package.RelatedParts(current, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme").FirstOrDefault();

        XDocument? xml = themePart is null ? null : TryXml(themePart);

        // A missing or unreadable theme yields ThemeColors.Empty, which is cached like a real
        // result.
        ThemeColors result = xml is null ? ThemeColors.Empty : ThemeColors.Parse(xml);

        themes[partName] = result;

        return result;

    }



    /// <summary>Bounds inherited for a placeholder from its layout (then the master).</summary>

    public Rect? InheritedBounds(string ownerPart, string? type, uint? idx)

    {

        string owner = ownerPart;

        // Two levels at most: the owner's layout, then that layout's master.
        for (int i = 0; i < 2; i++)

        {

            // The owner's root element picks the parent relationship; any other root, or an
            // unreadable owner, gives null and ends the search.
            string relationship = TryXml(owner)?.Root?.Name.LocalName switch

            {

                "sld" => "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideLayout",

                "sldLayout" => "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideMaster",

                _ => null!,

            };

            string? part = relationship is null ? null : Package.RelatedParts(owner, relationship).FirstOrDefault();

            if (part is null || TryXml(part)?.Root is not { } root)

            {

                return null;

            }



            List<PptShape> placeholders = PptShape.Read(this, part, root.Element(PptNs.P + "cSld")?.Element(PptNs.P + "spTree"))

                .Where(s => s.IsPlaceholder).ToList();

            // An idx match wins; otherwise types are compared in canonical form, so a slide's
            // subTitle placeholder can take the layout's body placeholder.
            PptShape? match = (idx is null ? null : placeholders.FirstOrDefault(s => s.PlaceholderIdx == idx))

                ?? placeholders.FirstOrDefault(s => SamePlaceholderType(s.PlaceholderType, type));

            // A match without bounds does not end the search; the loop climbs to the master.
            if (match?.Bounds is { } found)

            {

                return found;

            }



            owner = part;

        }



        return null;

    }



    private static bool SamePlaceholderType(string? a, string? b) =>

        CanonicalPlaceholder(a) == CanonicalPlaceholder(b);



    /// <summary>SlideLayouts/Slide placeholder type naming convention.</summary>

    public static string CanonicalPlaceholder(string? type) => type switch

    {

        "obj" or "body" or "subTitle" => "body",

        "ctrTitle" => "title",

        _ => type ?? "body",

    };



    /// <summary>
    /// Layouts come in master order, then in each master's sldLayoutId order. A master or layout
    /// whose target is missing, external or unreadable is skipped without error.
    /// </summary>
    private List<PptLayout> ReadLayouts()

    {

        List<PptLayout> layouts = [];

        foreach (XElement masterId in Root.Element(PptNs.P + "sldMasterIdLst")?.Elements(PptNs.P + "sldMasterId")

            ?? Enumerable.Empty<XElement>())

        {

            if (Target(PartName, masterId.Attribute(PptNs.R + "id")?.Value) is not { } masterPart

                || TryXml(masterPart)?.Root is not { } master)

            {

                continue;

            }



            foreach (XElement layoutId in master.Element(PptNs.P + "sldLayoutIdLst")?.Elements(PptNs.P + "sldLayoutId")

                ?? Enumerable.Empty<XElement>())

            {

                if (Target(masterPart, layoutId.Attribute(PptNs.R + "id")?.Value) is { } layoutPart

                    && TryXml(layoutPart)?.Root is { } layout)

                {

                    layouts.Add(new PptLayout(this, layoutPart, layout, masterPart));

                }

            }

        }



        return layouts;

    }



    private List<PptSlide> ReadSlides()

    {

        List<PptSlide> slides = [];

        foreach (XElement slideId in Root.Element(PptNs.P + "sldIdLst")?.Elements(PptNs.P + "sldId")

            ?? Enumerable.Empty<XElement>())

        {

            // Unlike layouts, a slide id without an internal slide part throws.
            string slidePart = Target(PartName, slideId.Attribute(PptNs.R + "id")?.Value)

                ?? throw new DocumentReadException(Package.FilePath, $"slide id {slideId.Attribute("id")?.Value} has no slide part");

            XElement root = Xml(slidePart).Root ?? throw new DocumentReadException(Package.FilePath, $"{slidePart} is empty");

            string? layoutPart = Package.RelatedParts(slidePart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideLayout").FirstOrDefault();

            // Null when the slide has no layout relationship or its layout is not among those read
            // from the masters.
            PptLayout? layout = Layouts.FirstOrDefault(l => string.Equals(l.PartName, layoutPart, StringComparison.OrdinalIgnoreCase));



            // NumberStyles.None accepts digits only: "256" gives 256, while "-1", padded text or
            // values above uint.MaxValue give 0.
            uint id = uint.TryParse(slideId.Attribute("id")?.Value, NumberStyles.None, CultureInfo.InvariantCulture, out uint parsed)

                ? parsed : 0;

            // Index is 1-based: the first slide added sees Count 0 and gets 1.
            slides.Add(new PptSlide(this, slides.Count + 1, id, slidePart, root, layout));

        }



        return slides;

    }



    private List<PptSection> ReadSections()

    {

        // Only the first ext whose uri equals this fixed GUID is read.
        XElement? ext = Root.Element(PptNs.P + "extLst")?.Elements(PptNs.P + "ext")

            .FirstOrDefault(e => e.Attribute("uri")?.Value == "{521415D9-36F7-43E2-AB2F-B90AF26B5E84}");

        XElement? list = ext?.Element(PptNs.P14 + "sectionLst");

        // With no extension or list, the result is empty. Name and id default to "", and slide ids
        // are parsed as in ReadSlides, so unparsable ones become 0.
        return list?.Elements(PptNs.P14 + "section").Select(s => new PptSection(

            s.Attribute("name")?.Value ?? "",

            s.Attribute("id")?.Value ?? "",

            (s.Element(PptNs.P14 + "sldIdLst")?.Elements(PptNs.P14 + "sldId")

                ?? Enumerable.Empty<XElement>()).Select(i =>

                    uint.TryParse(i.Attribute("id")?.Value, NumberStyles.None, CultureInfo.InvariantCulture, out uint value) ? value : 0).ToList())).ToList()

            ?? [];

    }



    /// <summary>
    /// Only the first id element of the list is used; null when it is missing or its relationship
    /// is missing or external.
    /// </summary>
    private string? FirstTarget(XElement? idElement) =>

        Target(PartName, idElement?.Attribute(PptNs.R + "id")?.Value);



    /// <summary>
    /// A leading sign is allowed, so "-5" gives -5; whitespace, separators or a null attribute give
    /// null.
    /// </summary>
    internal static long? Emu(XAttribute? attribute) =>

        long.TryParse(attribute?.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long value)

            ? value : null;

}
