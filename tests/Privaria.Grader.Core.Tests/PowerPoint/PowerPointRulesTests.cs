/*
 * Tests the rules shared beneath the check types by grading small checks against the fixture's
 * main deck. The group and transition cases use decks built and saved inside the test. Each table
 * feeds one Theory, which splices a selector, length or mode into a fixed check and compares the
 * status with either the message or the Expected and Actual fields. Malformed check parameters are
 * expected as Error with a fixed prefix plus the reason, which keeps them apart from an ordinary
 * Fail.
 */
using Privaria.Grader.Core.Engine;
using static Privaria.Grader.Core.Tests.PowerPoint.Deck;

namespace Privaria.Grader.Core.Tests.PowerPoint;

/// <summary>
/// The rules the PowerPoint checks rest on: slide and shape selectors, lengths and positions,
/// group and placeholder geometry, transition durations and preset look-ups, graded through
/// ExamGrader on the shared deck (see <see cref="PowerPointDecks"/>).
/// </summary>
public sealed class PowerPointRulesTests(PowerPointDecks decks) : IClassFixture<PowerPointDecks>
{
    /// <summary>
    /// Prefix of every Error message caused by a malformed check; each row appends the reason after
    /// it.
    /// </summary>
    private const string ParameterError = "Tham số của check không hợp lệ, cần sửa đề: ";

    /// <summary>
    /// Pairs status and message so that one assertion compares both.
    /// </summary>
    private static (GradeStatus, string) Outcome(CheckResult result) => (result.Status, result.Message);

    /// <summary>
    /// Slide 2 is the only hidden slide, so Pass shows that a selector picked slide 2, and each
    /// Fail message names the slide picked. -1 picks slide 5 of five, and "TRANG CHỦ" finds slide
    /// 1's link text regardless of case. -9 reaches past the first slide and fails as not found,
    /// while 0 and an empty object are Errors.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> SlideSelectors => new()
    {
        { "-1", GradeStatus.Fail, "Chưa ẩn slide 5." },
        { """{"textContains":"TRANG CHỦ"}""", GradeStatus.Fail, "Chưa ẩn slide 1." },
        { """{"index":2,"layout":"title and content"}""", GradeStatus.Pass, "Đã ẩn slide 2." },
        { """{"title":"Không có"}""", GradeStatus.Fail, "Không tìm thấy slide có tiêu đề \"Không có\"." },
        { "-9", GradeStatus.Fail, "Không tìm thấy slide thứ 9 từ cuối." },
        { "0", GradeStatus.Error, ParameterError + "a slide number must be a non-zero integer (1 = first slide, -1 = last slide)" },
        { "{}", GradeStatus.Error, ParameterError + "a slide selector needs index, textContains, title or layout" },
    };

    [Theory]
    [MemberData(nameof(SlideSelectors))]
    public void Slide_selectors_pick_by_number_from_either_end_title_text_and_layout(string selector, GradeStatus status, string message)
    {
        // The selector is inserted raw, so both numbers and objects reach the slide field.
        Assert.Equal((status, message), Outcome(decks.Grade($$"""{"type":"slide_hidden","slide":{{selector}}}""")));
    }

    /// <summary>The selected shape shows through the size a failing shape_size_equals reports.</summary>
    public static TheoryData<string, string> ShapeSelectors => new()
    {
        { """{"placeholder":"title"}""", "Kích thước của hình placeholder title là 9\" × 1\", cần 9.5\" × *." },
        { """{"placeholder":"body"}""", "Kích thước của hình placeholder body là 9\" × 5\", cần 9.5\" × *." },
        { """{"placeholder":"1"}""", "Kích thước của hình placeholder 1 là 9\" × 5\", cần 9.5\" × *." },
        { """{"kind":"shape","near":[1.2,2.6],"nth":2}""", "Kích thước của hình shape, tại (1.2\", 2.6\") (thứ 2) là 2\" × 1\", cần 9.5\" × *." },
        { """{"image":"logo.png"}""", "Kích thước của hình ảnh logo.png là 2\" × 2\", cần 9.5\" × *." },
        { """{"geometry":"RECT","textContains":"nhóm 2"}""", "Kích thước của hình có chữ \"nhóm 2\", dạng RECT là 2\" × 1\", cần 9.5\" × *." },
        { """{"kind":"group"}""", "Kích thước của hình group là 4\" × 1\", cần 9.5\" × *." },
        { """{"text":"Không có"}""", "Không tìm thấy hình chữ \"Không có\" trên slide 1." },
    };

    /// <summary>
    /// A width of 9.5in matches no shape on slide 1, so every selected shape fails, and the message
    /// shows which shape was chosen and its size. No height is given, hence "*". Both "body" and
    /// the index "1" pick the untyped idx-1 placeholder with its 9 × 5 frame.
    /// </summary>
    [Theory]
    [MemberData(nameof(ShapeSelectors))]
    public void Shape_selectors_match_canonical_placeholders_inherited_frames_points_images_and_groups(string selector, string message)
    {
        CheckResult result = decks.Grade($$"""{"type":"shape_size_equals","slide":1,"shape":{{selector}},"width":"9.5in"}""");

        Assert.Equal((GradeStatus.Fail, message), Outcome(result));
    }

    /// <summary>
    /// 2 in = 5.08 cm = 50.8 mm = 144 pt, at 72 pt per inch, so all four pass against Hộp A's 2 in
    /// width, while 2.1in fails. The non-error rows expect an empty message start, which StartsWith
    /// accepts for any message.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> Lengths => new()
    {
        { "\"2in\"", GradeStatus.Pass, "" },
        { "\"5.08cm\"", GradeStatus.Pass, "" },
        { "\"50.8mm\"", GradeStatus.Pass, "" },
        { "\"144pt\"", GradeStatus.Pass, "" },
        { "\"2.1in\"", GradeStatus.Fail, "" },
        { "\"2xx\"", GradeStatus.Error, ParameterError + "'2xx' is not a length such as 1.5in, 2cm or 12pt" },
    };

    [Theory]
    [MemberData(nameof(Lengths))]
    public void Lengths_read_inches_centimetres_millimetres_and_points_and_a_bad_one_is_a_parameter_error(string width, GradeStatus status, string messageStart)
    {
        CheckResult result = decks.Grade($$"""{"type":"shape_size_equals","slide":1,"shape":{"text":"Hộp A"},"width":{{width}}}""");

        Assert.Equal(status, result.Status);
        Assert.StartsWith(messageStart, result.Message);
    }

    /// <summary>
    /// Hộp B sits at (4, 2.5) sized 2 × 1. The leftOf row fails even with 0.5in tolerance, because
    /// B's left edge at 4 is past C's right edge at 3.5. inside passes because B lies within the
    /// body placeholder spanning x 0.5–9.5 and y 1.5–6.5. The last row omits region and is an
    /// Error.
    /// </summary>
    public static TheoryData<string, GradeStatus, string, string> Positions => new()
    {
        { "\"mode\":\"below\",\"ref\":{\"text\":\"Hộp A\"}", GradeStatus.Fail, "bên dưới (1\", 2.5\") 2\" × 1\"", "(4\", 2.5\") 2\" × 1\"" },
        { "\"mode\":\"inside\",\"ref\":{\"placeholder\":\"body\"}", GradeStatus.Pass, "bên trong (0.5\", 1.5\") 9\" × 5\"", "(4\", 2.5\") 2\" × 1\"" },
        { "\"mode\":\"leftOf\",\"ref\":{\"text\":\"Hộp C\"},\"tolerance\":\"0.5in\"", GradeStatus.Fail, "bên trái (1.5\", 3\") 2\" × 1\"", "(4\", 2.5\") 2\" × 1\"" },
        { "\"mode\":\"region\",\"region\":\"topLeft\"", GradeStatus.Pass, "TopLeft", "(4\", 2.5\") 2\" × 1\"" },
        { "\"mode\":\"region\"", GradeStatus.Error, ParameterError + "mode region needs region", "" },
    };

    [Theory]
    [MemberData(nameof(Positions))]
    public void Positions_compare_edges_within_the_tolerance_and_report_frames_in_inches(string mode, GradeStatus status, string expected, string actual)
    {
        CheckResult result = decks.Grade($$"""{"type":"shape_position","slide":1,"shape":{"text":"Hộp B"},{{mode}}}""");

        Assert.Equal(status, result.Status);
        // Error rows compare the message; other rows compare the Expected and Actual frames, each
        // given as (x, y) width × height in inches.
        if (status == GradeStatus.Error)
            Assert.Equal(expected, result.Message);
        else
            Assert.Equal((expected, actual), (result.Expected, result.Actual));
    }

    [Fact]
    public void A_scaled_group_maps_its_children_onto_the_slide()
    {
        // Child space 2 × 1 shown at 4 × 2: the child at (1, 0.5) sized 1 × 0.5 lands at (3, 2) sized 2 × 1.
        string deck = new Deck().Slide(
            $"<p:grpSp><p:nvGrpSpPr><p:cNvPr id=\"2\" name=\"G\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr><a:xfrm><a:off x=\"{Emu(1)}\" y=\"{Emu(1)}\"/>" +
            $"<a:ext cx=\"{Emu(4)}\" cy=\"{Emu(2)}\"/><a:chOff x=\"0\" y=\"0\"/><a:chExt cx=\"{Emu(2)}\" cy=\"{Emu(1)}\"/></a:xfrm></p:grpSpPr>" +
            Sp(3, "Child", 1, 0.5, 1, 0.5, "Con") + "</p:grpSp>").Save(decks.File("group.pptx"));

        // The region mode is used here only to read Actual, which is the child's frame after
        // mapping onto the slide.
        CheckResult result = decks.Grade("""{"type":"shape_position","slide":1,"shape":{"text":"Con"},"mode":"region","region":"topLeft"}""", deck);

        Assert.Equal((GradeStatus.Pass, "(3\", 2\") 2\" × 1\""), (result.Status, result.Actual));
    }

    /// <summary>
    /// Slides without p14:dur fall back to their speed: slide 1 at slow reads as 1000 ms, and slide
    /// 2 at fast and slide 3 with no speed read as 500 ms. Slide 4's p14:dur 1200 wins over slow,
    /// and slide 5 has no transition.
    /// </summary>
    [Fact]
    public void Transition_durations_come_from_p14_dur_before_the_speed()
    {
        string deck = new Deck()
            .Slide("", "<p:transition spd=\"slow\"><p:fade/></p:transition>")
            .Slide("", "<p:transition spd=\"fast\"><p:fade/></p:transition>")
            .Slide("", "<p:transition><p:fade/></p:transition>")
            .Slide("", "<p:transition spd=\"slow\" p14:dur=\"1200\"><p:fade/></p:transition>")
            .Slide("")
            .Save(decks.File("transitions.pptx"));

        CheckResult result = decks.Grade("""{"type":"transition_duration_equals","ms":1000,"tolerance":0}""", deck);

        // Only mismatching slides are listed, so slide 1 at exactly 1000 ms is absent even with
        // tolerance 0, and a slide with no transition shows as "không có".
        Assert.Equal("slide 2: 500, slide 3: 500, slide 4: 1200, slide 5: không có", result.Actual);
        // Restricting the check to slide 1 leaves only its matching slow transition, so it passes.
        Assert.Equal(GradeStatus.Pass, decks.Grade("""{"type":"transition_duration_equals","slides":[1],"ms":1000}""", deck).Status);
    }

    /// <summary>
    /// Hộp B has no effect at all, so its message differs from Zoom on Hộp A, which has an effect
    /// but not Zoom. Bounce is not a known preset name and grades as a parameter Error.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> Presets => new()
    {
        { """{"type":"animation_effect_is","slide":1,"shape":{"text":"Hộp B"},"effect":"Fade"}""", GradeStatus.Fail, "hình chữ \"Hộp B\" chưa có hiệu ứng hoạt hình." },
        { """{"type":"animation_effect_is","slide":1,"shape":{"text":"Hộp A"},"effect":"Bounce"}""", GradeStatus.Error, ParameterError + "'Bounce' is not a preset of the animations table" },
        { """{"type":"animation_duration_equals","slide":1,"shape":{"text":"Hộp A"},"effect":"Zoom","ms":500}""", GradeStatus.Fail, "hình chữ \"Hộp A\" chưa có hiệu ứng Zoom." },
        { """{"type":"slide_transition_is","slides":[5],"effect":"Fade"}""", GradeStatus.Fail, "Slide 5 chưa có hiệu ứng chuyển tiếp Fade." },
    };

    /// <summary>
    /// Effects count only on their own shape; presets are looked up by name, an unknown one is a
    /// fault in the exam; a transition is read from the mc:Choice branch, not its fallback.
    /// </summary>
    [Theory]
    [MemberData(nameof(Presets))]
    public void Effects_and_transitions_match_the_recorded_presets(string check, GradeStatus status, string message)
    {
        Assert.Equal((status, message), Outcome(decks.Grade(check)));
    }
}
