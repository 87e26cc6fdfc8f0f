/*
 * Builds a temporary folder holding the main five-slide deck, a one-slide source deck and short
 * text files used as exam resources, then grades single checks against them. Grade wraps one check
 * JSON in a one-task package and points the grading input at a deck (the main one unless another
 * is given), the resource paths and an optional live snapshot. It then returns the single check
 * result from ExamGrader. Media builds relationship parts for the Deck builder, and MainDeck
 * assembles the slides from Deck helpers.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Tests.Core;
using static Privaria.Grader.Core.Tests.PowerPoint.Deck;

namespace Privaria.Grader.Core.Tests.PowerPoint;

/// <summary>
/// The decks and exam resources the PowerPoint tests grade, written once per test class, and the
/// way the program grades a check: one task through <see cref="ExamGrader"/>.
/// </summary>
public sealed class PowerPointDecks : IDisposable
{
    /// <summary>
    /// Namespace URIs reused by the diagram frame and its parts, and by the chart frame and its
    /// chart part.
    /// </summary>
    private const string Dgm = "http://schemas.openxmlformats.org/drawingml/2006/diagram";
    private const string Chart = "http://schemas.openxmlformats.org/drawingml/2006/chart";

    /// <summary>
    /// Every file the fixture and the tests write goes here through File, including test decks such
    /// as group.pptx, so their names must not clash with deck.pptx or the resources.
    /// </summary>
    private readonly TempFolder temp = new();

    /// <summary>
    /// The resources must exist before any grading, because Grade passes their paths; their order
    /// in the list follows this initialiser.
    /// </summary>
    public PowerPointDecks()
    {
        // Each resource is a short text file. nguon.pptx holds one slide and an icon.png part
        // whose name and text match the icon that slide 3 of the main deck embeds, and
        // slide_inserted_from_file relies on that match.
        Resources = [Resource("logo.png", "IMG-LOGO"), Resource("bullet.png", "BULLET"), Resource("bg.png", "BG"),
            Resource("audio.mp3", "AUDIO"), Resource("model.glb", "GLB"),
            new Deck().Slide(Sp(2, "X", 1, 1, 1, 1, "Nguồn")).Part(Media("icon.png", "ICON", "rIdX")).Save(temp.File("nguon.pptx"))];
        // The main deck is saved to deck.pptx, the same name that Grade passes to the package
        // builder.
        Main = MainDeck().Save(temp.File("deck.pptx"));
    }

    /// <summary>The deck most rows grade; see <see cref="MainDeck"/>.</summary>
    public string Main { get; }

    /// <summary>
    /// Full paths of the resource files and nguon.pptx, handed unchanged to every GradingInput.
    /// </summary>
    public IReadOnlyList<string> Resources { get; }

    /// <summary>
    /// Lets tests save extra decks beside the fixture's own files.
    /// </summary>
    public string File(string name) => temp.File(name);

    public void Dispose() => temp.Dispose();

    /// <summary>Grades one check the way the program does: a one-task package through ExamGrader.</summary>
    public CheckResult Grade(string check, string? deck = null, string? start = null, LiveSnapshot? live = null)
    {
        // The double-dollar raw string keeps single braces literal, so the check JSON is spliced
        // in whole as the only entry of checks in task t1.
        ExamPackage package = GraderTests.Package(ExamApp.PowerPoint,
            $$"""[{"taskId":"t1","prompt":{"vi":"T"},"checks":[{{check}}]}]""", "\"deck.pptx\"");
        // WorkFiles holds the deck being graded; StartFiles stays empty unless a start deck is
        // given; OutputDir is empty.
        var input = new GradingInput
        {
            WorkFiles = [deck ?? Main], StartFiles = start is null ? [] : [start], OutputDir = "",
            Resources = Resources, LiveSnapshot = live,
        };
        // The package holds exactly one check, so Checks[0] is the result for the check passed in.
        return ExamGrader.Default.GradeTask(package, "p1", "t1", input).Checks[0];
    }

    /// <summary>
    /// Writes the text under the given name in the temp folder, replacing any earlier file of that
    /// name, and returns its full path.
    /// </summary>
    private string Resource(string name, string content)
    {
        System.IO.File.WriteAllText(temp.File(name), content);
        return temp.File(name);
    }

    /// <summary>A media part with the given text content, related from the slide (or the part named).</summary>
    public static OoxmlPart Media(string name, string content, string id, string type = "image", string? source = null) =>
        new("ppt/media/" + name, content, Rel + type, source, Id: id);

    /// <summary>
    /// Five slides. 1 "Tổng quan": a ctrTitle, an untyped content placeholder that inherits its
    /// frame, boxes A, B (top-aligned with A) and C (overlapping A), a styled picture, a group, a
    /// two-column text box, a red run and a link; Fade on A, a Fade transition at medium speed.
    /// 2 "Dữ liệu" (hidden): a bar chart with a data table, a 2×2 table. 3 "Đa phương tiện": an
    /// audio clip, a 3D model, a SmartArt, a highlighter stroke over "Quan trọng", a Lines path on
    /// the model. 4 "Giới thiệu": a picture background, a slide zoom to slide 2, a footer and a
    /// slide number. 5 "Kết thúc": a 2 s Vortex transition. Three sections, manual advance,
    /// portrait notes, a handout master header and three layouts.
    /// </summary>
    private static Deck MainDeck()
    {
        // Coordinates are in inches, given as x, y, width, height. A at (1, 2.5) and B at (4, 2.5)
        // share a top edge, C at (1.5, 3) overlaps A, and the group's members at x 1–3 and 3–5
        // touch without overlapping. The idx-1 placeholder has no frame of its own; the selector
        // tests report it at (0.5, 1.5) sized 9 × 5, the layout's content frame. The last box
        // holds plain "Chữ ", red "Đỏ" and "Trang chủ" linked through rIdLink.
        string slide1 =
            Placeholder(2, "ctrTitle", "Tổng quan", 0.5, 0.3, 9, 1) + Placeholder(3, null, "Nội dung chính", idx: 1) +
            Sp(4, "A", 1, 2.5, 2, 1, "Hộp A") + Sp(5, "B", 4, 2.5, 2, 1, "Hộp B") + Sp(6, "C", 1.5, 3, 2, 1, "Hộp C") +
            Pic(7, 7, 2.5, 2, 2, "rIdImg", "Logo công ty",
                "<a:extLst><a:ext uri=\"{BEBA8EAE-BF5A-486C-A8C5-ECC9F3942E4B}\"><a14:imgProps><a14:imgLayer r:embed=\"rIdImg\"><a14:imgEffect><a14:artisticPencilSketch/></a14:imgEffect></a14:imgLayer></a14:imgProps></a:ext></a:extLst>",
                "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom><a:ln w=\"88900\" cap=\"sq\"><a:solidFill><a:srgbClr val=\"FFFFFF\"/></a:solidFill><a:miter lim=\"800000\"/></a:ln>" +
                "<a:effectLst><a:outerShdw blurRad=\"55000\" dist=\"18000\" dir=\"5400000\" algn=\"tl\" rotWithShape=\"0\"><a:srgbClr val=\"000000\"><a:alpha val=\"40000\"/></a:srgbClr></a:outerShdw></a:effectLst>") +
            Group(8, 1, 5, 4, 1, Sp(9, "G1", 1, 5, 2, 1, "Nhóm 1") + Sp(10, "G2", 3, 5, 2, 1, "Nhóm 2")) +
            Sp(11, "Cols", 6, 5, 3, 1, "Hai cột", bodyPr: "<a:bodyPr numCol=\"2\"/>") +
            Sp(12, "Runs", 6, 6.2, 3, 1, body: "<a:p><a:r><a:rPr/><a:t>Chữ </a:t></a:r><a:r><a:rPr><a:solidFill><a:srgbClr val=\"FF0000\"/></a:solidFill></a:rPr><a:t>Đỏ</a:t></a:r>" +
                "<a:r><a:rPr><a:hlinkClick r:id=\"rIdLink\"/></a:rPr><a:t>Trang chủ</a:t></a:r></a:p>");
        // The chart frame points at rIdChart, whose part is added with the slide below. The table
        // has two rows of two cells, "Tên"/"Điểm" and "An"/"9", which the table_structure rows
        // count and search.
        string slide2 =
            Placeholder(2, "title", "Dữ liệu", 0.5, 0.3, 9, 1) +
            Frame(3, Chart, "<c:chart r:id=\"rIdChart\"/>") +
            Frame(4, "http://schemas.openxmlformats.org/drawingml/2006/table",
                "<a:tbl><a:tblGrid><a:gridCol w=\"1\"/><a:gridCol w=\"1\"/></a:tblGrid>" +
                "<a:tr><a:tc><a:txBody>" + Paragraph("Tên") + "</a:txBody></a:tc><a:tc><a:txBody>" + Paragraph("Điểm") + "</a:txBody></a:tc></a:tr>" +
                "<a:tr><a:tc><a:txBody>" + Paragraph("An") + "</a:txBody></a:tc><a:tc><a:txBody>" + Paragraph("9") + "</a:txBody></a:tc></a:tr></a:tbl>", 6, 1);
        // Shape ids matter here: the timing below targets spid 3, the audio picture, and spid 5,
        // the 3D model frame. The ink content part lies at (1, 5.2) sized 2 × 0.5, inside the
        // "Quan trọng" box at (1, 5) sized 3 × 1, so the stroke covers that text.
        string slide3 =
            Placeholder(2, "title", "Đa phương tiện", 0.5, 0.3, 9, 1) +
            Pic(3, 1, 1.5, 1, 1, "rIdIcon", nvPr: "<a:audioFile r:link=\"rIdAudio\"/><p:extLst><p:ext uri=\"{DAA4B4D4-6D71-4841-9C94-3DE7FCFB9230}\">" +
                "<p14:media r:embed=\"rIdAudio\"><p14:fade in=\"1000\"/></p14:media></p:ext></p:extLst>") +
            Frame(5, "http://schemas.microsoft.com/office/drawing/2017/model3d",
                "<am3d:model3d r:embed=\"rIdGlb\"><am3d:trans><am3d:rot ax=\"0\" ay=\"5400000\" az=\"0\"/></am3d:trans></am3d:model3d>", 3, 1.5, 2, 2) +
            Frame(6, Dgm, "<dgm:relIds r:dm=\"rIdDm\" r:lo=\"rIdLo\" r:qs=\"rIdQs\" r:cs=\"rIdCs\"/>", 6, 1.5, 3, 2) +
            Sp(8, "Note", 1, 5, 3, 1, "Quan trọng") +
            "<p:contentPart r:id=\"rIdInk\"><p14:nvContentPartPr><p14:cNvPr id=\"7\" name=\"Ink 7\"/><p14:cNvContentPartPr/><p14:nvPr/></p14:nvContentPartPr>" +
            $"<p14:xfrm><a:off x=\"{Emu(1)}\" y=\"{Emu(5.2)}\"/><a:ext cx=\"{Emu(2)}\" cy=\"{Emu(0.5)}\"/></p14:xfrm></p:contentPart>";
        // A click sequence holds the audio play command, then a path effect on the model lasting
        // 2000 ms. The audio node after it has numSld 999 and repeatCount indefinite, which the
        // audio row reads as playing across slides and looping.
        string audioTiming =
            "<p:timing><p:tnLst><p:par><p:cTn id=\"1\" dur=\"indefinite\" nodeType=\"tmRoot\"><p:childTnLst><p:seq><p:cTn id=\"2\" nodeType=\"mainSeq\"><p:childTnLst>" +
            "<p:par><p:cTn id=\"3\" presetID=\"1\" presetClass=\"mediacall\" presetSubtype=\"0\" nodeType=\"clickEffect\"><p:childTnLst>" +
            "<p:cmd type=\"call\" cmd=\"playFrom(0.0)\"><p:cBhvr><p:cTn id=\"4\" dur=\"1\"/><p:tgtEl><p:spTgt spid=\"3\"/></p:tgtEl></p:cBhvr></p:cmd></p:childTnLst></p:cTn></p:par>" +
            "<p:par><p:cTn id=\"5\" presetID=\"42\" presetClass=\"path\" presetSubtype=\"0\" nodeType=\"clickEffect\"><p:childTnLst>" +
            "<p:animMotion path=\"M 0 0 L 0 0.25 E\"><p:cBhvr><p:cTn id=\"6\" dur=\"2000\"/><p:tgtEl><p:spTgt spid=\"5\"/></p:tgtEl></p:cBhvr></p:animMotion></p:childTnLst></p:cTn></p:par>" +
            "</p:childTnLst></p:cTn></p:seq>" +
            "<p:audio><p:cMediaNode numSld=\"999\"><p:cTn id=\"7\" repeatCount=\"indefinite\"/><p:tgtEl><p:spTgt spid=\"3\"/></p:tgtEl></p:cMediaNode></p:audio>" +
            "</p:childTnLst></p:cTn></p:par></p:tnLst></p:timing>";
        // The zoom's sldId 257 is the slide that the zoom checks report as 2. The slide-number
        // placeholder gets an empty body, and the Replace swaps an empty "<a:p/>" for a slidenum
        // field showing 4.
        string slide4 =
            Placeholder(2, "title", "Giới thiệu", 0.5, 0.3, 9, 1) +
            Frame(3, "http://schemas.microsoft.com/office/powerpoint/2016/slidezoom",
                "<pslz:sldZm xmlns:pslz=\"http://schemas.microsoft.com/office/powerpoint/2016/slidezoom\"><pslz:sldZmObj sldId=\"257\" cId=\"0\"/></pslz:sldZm>", 1, 2, 3, 2) +
            Placeholder(4, "ftr", "Privaria", 3, 6.8, 4, 0.4) +
            Placeholder(5, "sldNum", "", 9, 6.8, 1, 0.4, body: "") .Replace("<a:p/>", "<a:p><a:fld id=\"{B6F15528-21DE-4FAA-801E-634DDDAF4B2B}\" type=\"slidenum\"><a:t>4</a:t></a:fld></a:p>");
        // A level-1 picture bullet embedding rIdBu. It is placed on the "Ảnh" layout's body
        // placeholder, whose bullet.png part is added with that layout.
        string bullet = "<a:lstStyle><a:lvl1pPr><a:buBlip><a:blip r:embed=\"rIdBu\"/></a:buBlip></a:lvl1pPr></a:lstStyle>";

        // Layouts and slides are numbered in call order. Slide 1 gets a medium-speed Fade, a 500
        // ms Effect on shape 4 (Hộp A) and the link relationship rIdLink. Slide 2 is hidden by
        // show="0" and carries the chart part. Slide 4's background image has alphaModFix amt
        // 70000. Slide 5's 2000 ms Vortex sits in mc:Choice, with a Fade fallback. Sections 1 |
        // 2–4 | 5, useTimings="0", a notes page taller than wide and a handout header complete the
        // deck.
        return new Deck()
            .Layout("Title and Content", Placeholder(2, "title", "", 0.5, 0.3, 9, 1) + Placeholder(3, null, "", 0.5, 1.5, 9, 5, idx: 1))
            .Layout("Title Slide", Placeholder(2, "ctrTitle", "", 1, 2, 8, 1.5) + Placeholder(3, "subTitle", "", 1, 4, 8, 1, idx: 1))
            .Layout("Ảnh", Placeholder(2, "title", "", 0.5, 0.3, 9, 1) + Placeholder(3, "body", "", 0.5, 1.5, 4, 5, idx: 1, body: bullet)
                + Placeholder(4, "pic", "", 5, 1.5, 4, 5, idx: 2),
                Media("bullet.png", "BULLET", "rIdBu"))
            .Slide(slide1, "<p:transition spd=\"med\"><p:fade/></p:transition>" + Effect(4, "entr", 10, 0, 500), "",
                "", Media("logo.png", "IMG-LOGO", "rIdImg"))
            .Link(1, "rIdLink", "https://example.com/")
            .Slide(slide2, "", " show=\"0\"", "", new OoxmlPart("ppt/charts/chart1.xml",
                $"<c:chartSpace xmlns:c=\"{Chart}\"><c:chart><c:plotArea><c:barChart><c:barDir val=\"col\"/><c:grouping val=\"clustered\"/>" +
                "<c:ser><c:tx><c:strRef><c:strCache><c:pt idx=\"0\"><c:v>Doanh thu</c:v></c:pt></c:strCache></c:strRef></c:tx>" +
                "<c:cat><c:strRef><c:strCache><c:pt idx=\"0\"><c:v>Q1</c:v></c:pt><c:pt idx=\"1\"><c:v>Q2</c:v></c:pt></c:strCache></c:strRef></c:cat>" +
                "<c:val><c:numRef><c:numCache><c:pt idx=\"0\"><c:v>10</c:v></c:pt><c:pt idx=\"1\"><c:v>20.5</c:v></c:pt></c:numCache></c:numRef></c:val></c:ser>" +
                "</c:barChart><c:dTable><c:showKeys val=\"1\"/></c:dTable></c:plotArea></c:chart></c:chartSpace>", Rel + "chart", Id: "rIdChart"))
            .Slide(slide3, audioTiming, "", "",
                Media("icon.png", "ICON", "rIdIcon"), Media("audio.mp3", "AUDIO", "rIdAudio", "audio"),
                Media("model.glb", "GLB", "rIdGlb", "model3d"),
                new OoxmlPart("ppt/diagrams/layout1.xml", $"<dgm:layoutDef xmlns:dgm=\"{Dgm}\" uniqueId=\"urn:microsoft.com/office/officeart/2005/8/layout/process1\"/>", Rel + "diagramLayout", Id: "rIdLo"),
                new OoxmlPart("ppt/diagrams/data1.xml", $"<dgm:dataModel xmlns:dgm=\"{Dgm}\" xmlns:a=\"{OoxmlBuilder.A}\"><dgm:ptLst><dgm:pt modelId=\"0\" type=\"doc\"/>" +
                    "<dgm:pt modelId=\"1\"><dgm:t><a:p><a:r><a:t>Bước 1</a:t></a:r></a:p></dgm:t></dgm:pt><dgm:pt modelId=\"2\"><dgm:t><a:p><a:r><a:t>Bước 2</a:t></a:r></a:p></dgm:t></dgm:pt></dgm:ptLst>" +
                    "<dgm:cxnLst><dgm:cxn modelId=\"9\" srcId=\"0\" destId=\"2\" srcOrd=\"1\"/><dgm:cxn modelId=\"8\" srcId=\"0\" destId=\"1\" srcOrd=\"0\"/></dgm:cxnLst></dgm:dataModel>",
                    Rel + "diagramData", Id: "rIdDm"),
                new OoxmlPart("ppt/ink/ink1.xml", "<inkml:ink xmlns:inkml=\"http://www.w3.org/2003/InkML\"><inkml:definitions><inkml:brush xml:id=\"br0\">" +
                    "<inkml:brushProperty name=\"width\" value=\"0.5\" units=\"cm\"/><inkml:brushProperty name=\"color\" value=\"#FFFF00\"/>" +
                    "<inkml:brushProperty name=\"tip\" value=\"rectangle\"/><inkml:brushProperty name=\"rasterOp\" value=\"maskPen\"/></inkml:brush></inkml:definitions></inkml:ink>",
                    Rel + "customXml", Id: "rIdInk"))
            .Slide(slide4, "", "", "<a:blipFill><a:blip r:embed=\"rIdBg\"><a:alphaModFix amt=\"70000\"/></a:blip><a:stretch><a:fillRect/></a:stretch></a:blipFill>",
                Media("bg.png", "BG", "rIdBg"))
            .Slide(Placeholder(2, "title", "Kết thúc", 0.5, 0.3, 9, 1),
                "<mc:AlternateContent><mc:Choice Requires=\"p14\"><p:transition spd=\"slow\" p14:dur=\"2000\"><p14:vortex dir=\"r\"/></p:transition></mc:Choice>" +
                "<mc:Fallback><p:transition spd=\"slow\"><p:fade/></p:transition></mc:Fallback></mc:AlternateContent>")
            .Sections(("Mở đầu", [1]), ("Nội dung", [2, 3, 4]), ("Kết", [5]))
            .PresProps("<p:showPr useTimings=\"0\"/>")
            .NotesSize(6858000, 9144000)
            .HandoutMaster(Placeholder(2, "hdr", "Tài liệu phát tay", 0, 0, 3, 0.5));
    }
}
