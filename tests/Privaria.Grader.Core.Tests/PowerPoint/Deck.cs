/*
 * Builds a small PowerPoint package for tests. Fluent calls queue slides, layouts, sections and
 * extra parts. Save turns them into presentation.xml plus a part for the single slide master, each
 * layout and each slide, together with the relationships that join them, and writes the package
 * through OoxmlBuilder.Pptx. Every slide is tied to layout 1, so when no layout was added, Save
 * first adds a Title and Content one. The static helpers convert inch positions to EMU and return
 * shape and timing XML for Slide, Layout and HandoutMaster.
 */
using System.Globalization;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.PowerPoint;

/// <summary>
/// A small .pptx for the PowerPoint tests: one master, named layouts, slides from their shape XML,
/// and optionally sections, presProps, a handout master, the notes size and external links, in the
/// <see cref="OoxmlPart"/> terms of the shared builder. Shape helpers take positions in inches.
/// </summary>
public sealed class Deck
{
    /// <summary>Every prefix the parts use, declared on each root.</summary>
    public const string Ns =
        "xmlns:p=\"" + OoxmlBuilder.P + "\" xmlns:a=\"" + OoxmlBuilder.A + "\" xmlns:r=\"" + OoxmlBuilder.R + "\" " +
        "xmlns:p14=\"http://schemas.microsoft.com/office/powerpoint/2010/main\" " +
        "xmlns:a14=\"http://schemas.microsoft.com/office/drawing/2010/main\" " +
        "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" " +
        "xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\" " +
        "xmlns:dgm=\"http://schemas.openxmlformats.org/drawingml/2006/diagram\" " +
        "xmlns:am3d=\"http://schemas.microsoft.com/office/drawing/2017/model3d\"";

    /// <summary>
    /// Prefix for relationship types; callers append the type name, as in Rel + "slide".
    /// </summary>
    public const string Rel = OoxmlBuilder.R + "/";

    /// <summary>
    /// Queued slides. Slide index i becomes slide{i+1}.xml, relationship rIdS{i+1} and sldId 256 +
    /// i.
    /// </summary>
    private readonly List<(string Shapes, string After, string Attributes, string Background, OoxmlPart[] Parts)> slides = [];
    /// <summary>
    /// Layouts in call order. Index i becomes slideLayout{i+1}.xml, listed by the master as
    /// rIdL{i+1}.
    /// </summary>
    private readonly List<(string Name, string Shapes, OoxmlPart[] Parts)> layouts = [];
    /// <summary>
    /// Parts from Part, PresProps, HandoutMaster and Link, added after every generated part.
    /// </summary>
    private readonly List<OoxmlPart> extra = [];
    /// <summary>
    /// These three fragments are spliced into presentation.xml as they are; when empty, the element
    /// is left out.
    /// </summary>
    private string sections = "";
    private string notesSize = "";
    private string handout = "";

    /// <summary>A slide on layout 1; <paramref name="after"/> follows cSld (transition, timing).</summary>
    public Deck Slide(string shapes, string after = "", string attributes = "", string background = "", params OoxmlPart[] parts)
    {
        slides.Add((shapes, after, attributes, background, parts));
        return this;
    }

    public Deck Layout(string name, string shapes = "", params OoxmlPart[] parts)
    {
        layouts.Add((name, shapes, parts));
        return this;
    }

    /// <summary>Sections as (name, slide numbers); ids are {0000000N-…}.</summary>
    public Deck Sections(params (string Name, int[] Slides)[] list)
    {
        // Slide numbers are 1-based and map to sldId 255 + n, the same id Save gives slide n as
        // 256 + index. Section lists therefore point at real slides, e.g. slide 1 is sldId 256.
        sections = "<p:extLst><p:ext uri=\"{521415D9-36F7-43E2-AB2F-B90AF26B5E84}\"><p14:sectionLst>" +
            string.Concat(list.Select((s, i) => $"<p14:section name=\"{s.Name}\" id=\"{SectionId(i + 1)}\"><p14:sldIdLst>" +
                string.Concat(s.Slides.Select(n => $"<p14:sldId id=\"{255 + n}\"/>")) + "</p14:sldIdLst></p14:section>")) +
            "</p14:sectionLst></p:ext></p:extLst>";
        return this;
    }

    /// <summary>
    /// n is padded to eight digits: 1 gives {00000001-0000-0000-0000-000000000000}.
    /// </summary>
    private static string SectionId(int n) => $"{{{n:D8}-0000-0000-0000-000000000000}}";

    public Deck NotesSize(long cx, long cy)
    {
        notesSize = $"<p:notesSz cx=\"{cx}\" cy=\"{cy}\"/>";
        return this;
    }

    public Deck PresProps(string showPr) => Part(new OoxmlPart("ppt/presProps.xml",
        $"<p:presentationPr {Ns}>{showPr}</p:presentationPr>", Rel + "presProps"));

    public Deck HandoutMaster(string shapes)
    {
        // The id here must equal the Id "rIdHm" given to the handout master part below, or the
        // list points at nothing.
        handout = "<p:handoutMasterIdLst><p:handoutMasterId r:id=\"rIdHm\"/></p:handoutMasterIdLst>";
        return Part(new OoxmlPart("ppt/handoutMasters/handoutMaster1.xml",
            $"<p:handoutMaster {Ns}><p:cSld><p:spTree>{shapes}</p:spTree></p:cSld></p:handoutMaster>", Rel + "handoutMaster", Id: "rIdHm"));
    }

    public Deck Part(OoxmlPart part)
    {
        extra.Add(part);
        return this;
    }

    /// <summary>An external hyperlink relationship from slide <paramref name="slide"/> (1-based).</summary>
    public Deck Link(int slide, string id, string url) =>
        Part(new OoxmlPart(url, "", Rel + "hyperlink", $"ppt/slides/slide{slide}.xml", Id: id, External: true));

    public string Save(string path)
    {
        // Every slide references slideLayout1.xml, so an empty layout list gets this default: a
        // title placeholder and an untyped body with idx 1.
        if (layouts.Count == 0)
            Layout("Title and Content", Placeholder(2, "title", "", 0.5, 0.3, 9, 1) + Placeholder(3, null, "", 0.5, 1.5, 9, 5, idx: 1));
        const string master = "ppt/slideMasters/slideMaster1.xml";
        // The master is presentation.xml's rIdM. It lists each layout with ids counting up from
        // 2147483649, one above the master's own sldMasterId 2147483648.
        var parts = new List<OoxmlPart>
        {
            new(master, $"<p:sldMaster {Ns}><p:cSld><p:spTree/></p:cSld><p:sldLayoutIdLst>" +
                string.Concat(layouts.Select((_, i) => $"<p:sldLayoutId id=\"{2147483649L + i}\" r:id=\"rIdL{i + 1}\"/>")) +
                "</p:sldLayoutIdLst></p:sldMaster>", Rel + "slideMaster", "ppt/presentation.xml", Id: "rIdM"),
        };
        for (int i = 0; i < layouts.Count; i++)
        {
            string name = $"ppt/slideLayouts/slideLayout{i + 1}.xml";
            parts.Add(new(name, $"<p:sldLayout {Ns}><p:cSld name=\"{layouts[i].Name}\"><p:spTree>{layouts[i].Shapes}</p:spTree></p:cSld></p:sldLayout>",
                Rel + "slideLayout", master, Id: $"rIdL{i + 1}"));
            // A part with empty content whose source is the layout, linking each layout back to
            // the master part added above as rIdMaster.
            parts.Add(new(master, "", Rel + "slideMaster", name, Id: "rIdMaster"));
            // Parts given without a Source hang off this layout; a part with its own Source keeps
            // it.
            parts.AddRange(layouts[i].Parts.Select(p => p with { Source = p.Source ?? name }));
        }
        for (int i = 0; i < slides.Count; i++)
        {
            var slide = slides[i];
            string name = $"ppt/slides/slide{i + 1}.xml";
            // A background fill is wrapped in bg/bgPr with an empty effectLst; without one, no bg
            // element is written.
            string bg = slide.Background.Length > 0 ? $"<p:bg><p:bgPr>{slide.Background}<a:effectLst/></p:bgPr></p:bg>" : "";
            // Attributes is placed straight after Ns inside the start tag, so it must begin with a
            // space.
            parts.Add(new(name, $"<p:sld {Ns}{slide.Attributes}><p:cSld>{bg}<p:spTree>{slide.Shapes}</p:spTree></p:cSld>{slide.After}</p:sld>",
                Rel + "slide", "ppt/presentation.xml", Id: $"rIdS{i + 1}"));
            // Each slide links to layout 1 whatever layouts exist; other layouts are reached only
            // through the master.
            parts.Add(new("ppt/slideLayouts/slideLayout1.xml", "", Rel + "slideLayout", name, Id: "rIdLayout"));
            parts.AddRange(slide.Parts.Select(p => p with { Source = p.Source ?? name }));
        }
        parts.AddRange(extra);
        // sldSz is fixed at 12192000 × 6858000 EMU, 13.333 by 7.5 inches. The handout list comes
        // before sldIdLst, and notesSz and sections come after sldSz, each only when set.
        return OoxmlBuilder.Pptx(path,
            $"<p:presentation {Ns}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rIdM\"/></p:sldMasterIdLst>{handout}" +
            "<p:sldIdLst>" + string.Concat(slides.Select((_, i) => $"<p:sldId id=\"{256 + i}\" r:id=\"rIdS{i + 1}\"/>")) + "</p:sldIdLst>" +
            $"<p:sldSz cx=\"12192000\" cy=\"6858000\"/>{notesSize}{sections}</p:presentation>", [.. parts]);
    }

    /// <summary>
    /// 914400 EMU per inch, rounded to the nearest whole EMU: 0.5 inch gives 457200 and 1.5 gives
    /// 1371600.
    /// </summary>
    public static string Emu(double inches) => ((long)Math.Round(inches * 914400)).ToString(CultureInfo.InvariantCulture);

    public static string Xfrm(double x, double y, double cx, double cy) =>
        $"<a:xfrm><a:off x=\"{Emu(x)}\" y=\"{Emu(y)}\"/><a:ext cx=\"{Emu(cx)}\" cy=\"{Emu(cy)}\"/></a:xfrm>";

    /// <summary>A text paragraph of one run per part; rPr goes on every run.</summary>
    public static string Paragraph(string text, string runProperties = "") =>
        $"<a:p><a:r><a:rPr lang=\"vi-VN\">{runProperties}</a:rPr><a:t>{text}</a:t></a:r></a:p>";

    /// <summary>A rectangle with optional text; <paramref name="body"/> replaces the default paragraph.</summary>
    public static string Sp(int id, string name, double x, double y, double cx, double cy, string text = "",
        string nvPr = "", string prst = "rect", string? body = null, string bodyPr = "<a:bodyPr/>") =>
        $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"{name}\"/><p:cNvSpPr/><p:nvPr>{nvPr}</p:nvPr></p:nvSpPr>" +
        $"<p:spPr>{Xfrm(x, y, cx, cy)}<a:prstGeom prst=\"{prst}\"><a:avLst/></a:prstGeom></p:spPr>" +
        $"<p:txBody>{bodyPr}{body ?? Paragraph(text)}</p:txBody></p:sp>";

    /// <summary>A placeholder; a null type writes an untyped (content) placeholder, a negative x no xfrm.</summary>
    public static string Placeholder(int id, string? type, string text, double x = -1, double y = 0, double cx = 0, double cy = 0,
        uint? idx = null, string body = "")
    {
        string ph = "<p:ph" + (type is null ? "" : $" type=\"{type}\"") + (idx is null ? "" : $" idx=\"{idx}\"") + "/>";
        string xfrm = x < 0 ? "" : Xfrm(x, y, cx, cy);
        // Empty text still writes an empty <a:p/> because a text body needs at least one
        // paragraph. Any body XML comes before that paragraph.
        return $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"Placeholder {id}\"/><p:cNvSpPr/><p:nvPr>{ph}</p:nvPr></p:nvSpPr>" +
            $"<p:spPr>{xfrm}</p:spPr><p:txBody><a:bodyPr/>{body}{(text.Length > 0 ? Paragraph(text) : "<a:p/>")}</p:txBody></p:sp>";
    }

    /// <summary>A picture whose blip is relationship <paramref name="embed"/>; <paramref name="spPr"/> follows the xfrm.</summary>
    public static string Pic(int id, double x, double y, double cx, double cy, string embed, string descr = "",
        string blip = "", string spPr = "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>", string nvPr = "") =>
        $"<p:pic><p:nvPicPr><p:cNvPr id=\"{id}\" name=\"Picture {id}\" descr=\"{descr}\"/><p:cNvPicPr/><p:nvPr>{nvPr}</p:nvPr></p:nvPicPr>" +
        $"<p:blipFill><a:blip r:embed=\"{embed}\">{blip}</a:blip><a:stretch><a:fillRect/></a:stretch></p:blipFill>" +
        $"<p:spPr>{Xfrm(x, y, cx, cy)}{spPr}</p:spPr></p:pic>";

    /// <summary>A graphic frame holding graphicData of the given uri.</summary>
    public static string Frame(int id, string uri, string data, double x = 1, double y = 1, double cx = 4, double cy = 3) =>
        $"<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"{id}\" name=\"Frame {id}\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr>" +
        $"<p:xfrm><a:off x=\"{Emu(x)}\" y=\"{Emu(y)}\"/><a:ext cx=\"{Emu(cx)}\" cy=\"{Emu(cy)}\"/></p:xfrm>" +
        $"<a:graphic><a:graphicData uri=\"{uri}\">{data}</a:graphicData></a:graphic></p:graphicFrame>";

    /// <summary>A group at its own place whose child space equals its frame.</summary>
    public static string Group(int id, double x, double y, double cx, double cy, string children) =>
        $"<p:grpSp><p:nvGrpSpPr><p:cNvPr id=\"{id}\" name=\"Group {id}\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr>" +
        $"<p:grpSpPr><a:xfrm><a:off x=\"{Emu(x)}\" y=\"{Emu(y)}\"/><a:ext cx=\"{Emu(cx)}\" cy=\"{Emu(cy)}\"/>" +
        $"<a:chOff x=\"{Emu(x)}\" y=\"{Emu(y)}\"/><a:chExt cx=\"{Emu(cx)}\" cy=\"{Emu(cy)}\"/></a:xfrm></p:grpSpPr>{children}</p:grpSp>";

    /// <summary>A slide timing whose main sequence holds one effect on <paramref name="spid"/>.</summary>
    public static string Effect(int spid, string presetClass, int presetId, int subtype = 0, int durMs = 500) =>
        "<p:timing><p:tnLst><p:par><p:cTn id=\"1\" dur=\"indefinite\" nodeType=\"tmRoot\"><p:childTnLst><p:seq><p:cTn id=\"2\" nodeType=\"mainSeq\"><p:childTnLst>" +
        $"<p:par><p:cTn id=\"3\" presetID=\"{presetId}\" presetClass=\"{presetClass}\" presetSubtype=\"{subtype}\" nodeType=\"clickEffect\"><p:childTnLst>" +
        $"<p:animEffect><p:cBhvr><p:cTn id=\"4\" dur=\"{durMs}\"/><p:tgtEl><p:spTgt spid=\"{spid}\"/></p:tgtEl></p:cBhvr></p:animEffect>" +
        "</p:childTnLst></p:cTn></p:par></p:childTnLst></p:cTn></p:seq></p:childTnLst></p:cTn></p:par></p:tnLst></p:timing>";
}
