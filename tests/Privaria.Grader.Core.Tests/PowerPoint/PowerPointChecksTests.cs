/*
 * Grades PowerPoint check types against the main deck through the fixture's Grade and asserts both
 * the status and the exact Vietnamese message. Rows sit in three TheoryData tables, and each table
 * feeds one Theory that forwards to Expect. Every row depends on the geometry, text and parts that
 * MainDeck writes, so editing that deck changes many expected messages here. Print options are
 * tested apart from the tables, because they come from a live snapshot rather than from the deck
 * file.
 */
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;

namespace Privaria.Grader.Core.Tests.PowerPoint;

/// <summary>
/// Every registered PowerPoint check type graded through ExamGrader on the shared deck: once
/// passing and once failing with its message, grouped by family.
/// </summary>
public sealed class PowerPointChecksTests(PowerPointDecks decks) : IClassFixture<PowerPointDecks>
{

    /// <summary>
    /// Compares status and message as one tuple, so a failing row shows both values together
    /// instead of stopping at the first mismatch.
    /// </summary>
    private void Expect(string check, GradeStatus status, string message)
    {
        // Grades against the main deck with no start file and no live snapshot, which every table
        // row relies on.
        CheckResult result = decks.Grade(check);
        Assert.Equal((status, message), (result.Status, result.Message));
    }

    /// <summary>
    /// Each row holds the check JSON, the expected status and the expected message, with sizes
    /// given in inches. "Hộp A" is written at 2 × 1 in, and 2.54cm is exactly 1 in, so the first
    /// row passes; sameAs the picture (2 × 2 in) fails with 2" × 1" against 2" × 2". The overlap
    /// row fails because C at (1.5, 3) overlaps A, which spans x 1–3 and y 2.5–3.5. The group
    /// members at x 1–3 and 3–5 only touch, and they pass. A selector that matches nothing ("Không
    /// có") fails like an ungrouped one rather than erroring.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> Shapes => new()
    {
        { """{"type":"shape_size_equals","slide":1,"shape":{"text":"Hộp A"},"width":"2in","height":"2.54cm"}""", GradeStatus.Pass, "Kích thước của hình chữ \"Hộp A\" đúng yêu cầu." },
        { """{"type":"shape_size_equals","slide":1,"shape":{"text":"Hộp A"},"sameAs":{"kind":"picture"}}""", GradeStatus.Fail, "Kích thước của hình chữ \"Hộp A\" là 2\" × 1\", cần 2\" × 2\"." },
        { """{"type":"shape_position","slide":1,"shape":{"text":"Hộp B"},"mode":"rightOf","ref":{"text":"Hộp A"}}""", GradeStatus.Pass, "hình chữ \"Hộp B\" nằm bên phải hình chữ \"Hộp A\"." },
        { """{"type":"shape_position","slide":1,"shape":{"text":"Hộp B"},"mode":"region","region":"bottomLeft"}""", GradeStatus.Fail, "hình chữ \"Hộp B\" chưa nằm ở vùng BottomLeft của slide." },
        { """{"type":"shapes_aligned","slide":1,"shapes":[{"text":"Hộp A"},{"text":"Hộp B"}],"edge":"top"}""", GradeStatus.Pass, "Các hình đã căn thẳng cạnh Top." },
        { """{"type":"shapes_aligned","slide":1,"shapes":[{"text":"Hộp A"},{"text":"Hộp C"}],"edge":"left"}""", GradeStatus.Fail, "Các hình chưa căn thẳng cạnh Left: 1\", 1.5\"." },
        { """{"type":"shapes_not_overlapping","slide":1,"shapes":{"textContains":"Hộp"},"count":3}""", GradeStatus.Fail, "Các hình vẫn chồng lên nhau." },
        { """{"type":"shapes_not_overlapping","slide":1,"shapes":{"textContains":"Nhóm"}}""", GradeStatus.Pass, "Các hình không chồng lên nhau." },
        { """{"type":"z_order_is","slide":1,"shapes":[{"text":"Hộp C"},{"text":"Hộp A"}]}""", GradeStatus.Pass, "Thứ tự lớp của các hình đúng yêu cầu." },
        { """{"type":"z_order_is","slide":1,"shapes":[{"text":"Hộp A"},{"text":"Nhóm 1"}]}""", GradeStatus.Fail, "Thứ tự lớp của các hình chưa đúng yêu cầu." },
        { """{"type":"shapes_grouped","slide":1,"members":{"textContains":"Nhóm"},"count":2}""", GradeStatus.Pass, "Đã nhóm 2 hình." },
        { """{"type":"shapes_grouped","slide":1,"members":{"textContains":"Hộp"}}""", GradeStatus.Fail, "Các hình chưa được nhóm." },
        { """{"type":"shapes_grouped","slide":1,"members":{"textContains":"Không có"}}""", GradeStatus.Fail, "Các hình chưa được nhóm." },
        { """{"type":"text_columns_equals","slide":1,"shape":{"text":"Hai cột"},"columns":2}""", GradeStatus.Pass, "Văn bản chia 2 cột." },
        { """{"type":"text_columns_equals","slide":1,"shape":{"text":"Hộp A"},"columns":2}""", GradeStatus.Fail, "Văn bản đang chia 1 cột, cần 2." },
        { """{"type":"picture_alt_text_equals","slide":1,"shape":{"kind":"picture"},"text":"logo công ty","ignoreCase":true}""", GradeStatus.Pass, "Alt text đúng yêu cầu." },
        { """{"type":"picture_alt_text_equals","slide":1,"shape":{"kind":"picture"},"text":"Ảnh"}""", GradeStatus.Fail, "Alt text của hình là \"Logo công ty\"." },
        { """{"type":"text_run_color_equals","slide":1,"text":"Đỏ","color":"#FF0000"}""", GradeStatus.Pass, "Chữ \"Đỏ\" có màu đúng yêu cầu." },
        { """{"type":"text_run_color_equals","slide":1,"text":"Chữ","color":"FF0000"}""", GradeStatus.Fail, "Chữ \"Chữ\" có màu mặc định, chưa đúng màu yêu cầu." },
        { """{"type":"hyperlink_on_text","slide":1,"text":"Trang chủ","url":"https://EXAMPLE.com"}""", GradeStatus.Pass, "Chữ \"Trang chủ\" liên kết đúng tới https://EXAMPLE.com." },
        { """{"type":"hyperlink_on_text","slide":1,"text":"Đỏ","url":"https://example.com"}""", GradeStatus.Fail, "Chữ \"Đỏ\" chưa liên kết tới https://example.com." },
        { """{"type":"ink_highlight_on_text","slide":3,"text":"Quan trọng","color":"FFFF00","width":"0.5cm"}""", GradeStatus.Pass, "Đã tô sáng chữ \"Quan trọng\" bằng bút highlighter." },
        { """{"type":"ink_highlight_on_text","slide":3,"text":"Quan trọng","color":"00FF00"}""", GradeStatus.Fail, "Chưa có nét highlighter đúng màu, độ rộng phủ lên chữ \"Quan trọng\"." },
        { """{"type":"table_structure","slide":2,"rows":2,"columns":2,"cells":[{"row":-1,"column":1,"text":"an"}]}""", GradeStatus.Pass, "Bảng đúng yêu cầu." },
        { """{"type":"table_structure","slide":2,"rows":3,"absentText":["Điểm"]}""", GradeStatus.Fail, "Bảng chưa đúng: bảng có 2 dòng, cần 3; bảng vẫn còn \"Điểm\"." },
    };

    [Theory]
    [MemberData(nameof(Shapes))]
    public void Shape_and_text_checks(string check, GradeStatus status, string message) => Expect(check, status, message);

    /// <summary>
    /// Slides are picked by number, by -1 for the last slide, or by title. Section names match
    /// regardless of case ("nội dung"), and the slide list passes in any order and is echoed as
    /// given. footer_settings with exclude [1, 2, 3, 5] passes because only slide 4 has footer and
    /// slide-number placeholders; without exclude, each other slide is listed, joined by "; ". The
    /// background row works out as 100 − 70000/1000 = 30 % transparency, from alphaModFix amt 70000
    /// on slide 4.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> Structure => new()
    {
        { """{"type":"slide_hidden","slide":{"title":"Dữ liệu"}}""", GradeStatus.Pass, "Đã ẩn slide 2." },
        { """{"type":"slide_hidden","slide":1}""", GradeStatus.Fail, "Chưa ẩn slide 1." },
        { """{"type":"section_contains_slides","name":"nội dung","slides":[4,2,3]}""", GradeStatus.Pass, "Section \"nội dung\" gồm đúng các slide 4, 2, 3." },
        { """{"type":"section_contains_slides","name":"Kết","slides":[4,5]}""", GradeStatus.Fail, "Section \"Kết\" gồm các slide 5, cần 4, 5." },
        { """{"type":"sections_equal","sections":[{"name":"Mở đầu","slides":[1]},{"name":"Nội dung","slides":[2,3,4]},{"name":"Kết","slides":[-1]}]}""", GradeStatus.Pass, "Các section đúng yêu cầu." },
        { """{"type":"sections_equal","sections":[{"name":"Mở đầu","slides":[1,2]},{"name":"Nội dung","slides":[3,4,5]}]}""", GradeStatus.Fail, "Các section là Mở đầu[1], Nội dung[2, 3, 4], Kết[5], cần Mở đầu[1, 2], Nội dung[3, 4, 5]." },
        { """{"type":"footer_settings","text":"Privaria","slideNumber":true,"exclude":[1,2,3,5]}""", GradeStatus.Pass, "Chân trang đúng yêu cầu." },
        { """{"type":"footer_settings","slideNumber":true}""", GradeStatus.Fail, "Chân trang chưa đúng: slide 1 chưa hiện số slide; slide 2 chưa hiện số slide; slide 3 chưa hiện số slide; slide 5 chưa hiện số slide." },
        { """{"type":"zoom_link_targets","kind":"slide","slide":4,"targets":[{"title":"Dữ liệu"}]}""", GradeStatus.Pass, "Slide Zoom trên slide 4 liên kết đúng." },
        { """{"type":"zoom_link_targets","kind":"slide","slide":4,"targets":[3]}""", GradeStatus.Fail, "Slide Zoom trên slide 4 liên kết tới 2, cần 3." },
        { """{"type":"content_preserved","slideCount":5,"texts":["Hộp C"],"layouts":["Ảnh"],"shapes":[{"slide":1,"shape":{"image":"logo.png"}}]}""", GradeStatus.Pass, "Nội dung bản trình bày được giữ nguyên." },
        { """{"type":"content_preserved","slideCount":6,"texts":["Hộp D"],"shapes":[{"slide":2,"shape":{"image":"logo.png"}}]}""", GradeStatus.Fail, "Nội dung bản trình bày bị thay đổi: có 5 slide thay vì 6; mất chữ \"Hộp D\"; mất hình ảnh logo.png trên slide 2." },
        { """{"type":"slide_inserted_from_file","slide":3,"textContains":"đa phương","source":"nguon.pptx"}""", GradeStatus.Pass, "Slide 3 là slide chèn từ tệp." },
        { """{"type":"slide_inserted_from_file","slide":1,"textContains":"Tổng","source":"nguon.pptx"}""", GradeStatus.Fail, "Slide 1 không chứa hình ảnh của nguon.pptx." },
        { """{"type":"slides_from_outline","after":1,"titles":["Dữ liệu","Đa phương tiện"],"bodies":[[],["Quan trọng"]],"followedBy":{"title":"Giới thiệu"}}""", GradeStatus.Pass, "Đã tạo các slide từ dàn bài sau slide 1." },
        { """{"type":"slides_from_outline","after":1,"texts":["Quan trọng","Dữ liệu"],"followedBy":{"title":"Giới thiệu"}}""", GradeStatus.Fail, "Các slide mới sau slide 1 thiếu \"Dữ liệu\" (hoặc sai thứ tự) so với dàn bài." },
        { """{"type":"slides_from_outline","after":1,"texts":["Đa          phương","tiện"],"followedBy":{"title":"Giới thiệu"}}""", GradeStatus.Pass, "Đã tạo 2 slide từ dàn bài sau slide 1." },
        { """{"type":"slideshow_advance_mode","manual":true}""", GradeStatus.Pass, "Cách chuyển slide khi trình chiếu đúng yêu cầu." },
        { """{"type":"slideshow_advance_mode","manual":false}""", GradeStatus.Fail, "Trình chiếu đang đặt chuyển slide thủ công." },
        { """{"type":"notes_orientation_is","orientation":"portrait"}""", GradeStatus.Pass, "Hướng trang ghi chú đúng yêu cầu." },
        { """{"type":"notes_orientation_is","orientation":"landscape"}""", GradeStatus.Fail, "Trang ghi chú đang nằm dọc." },
        { """{"type":"handout_master_text","placeholder":"hdr","text":"tài liệu phát tay","ignoreCase":true}""", GradeStatus.Pass, "Handout Master có hdr là \"tài liệu phát tay\"." },
        { """{"type":"handout_master_text","placeholder":"ftr","text":"Privaria"}""", GradeStatus.Fail, "Handout Master không có placeholder ftr." },
        { """{"type":"layout_exists","name":"Ảnh","basedOn":"Title and Content"}""", GradeStatus.Pass, "Có bố cục slide \"Ảnh\"." },
        { """{"type":"layout_exists","name":"Title and Content","basedOn":"Ảnh"}""", GradeStatus.Fail, "Bố cục \"Title and Content\" không giống bố cục \"Ảnh\": thiếu placeholder pic." },
        { """{"type":"layout_placeholder_present","layout":"Title and Content","placeholder":"body","region":"bottom","belowTitle":true}""", GradeStatus.Pass, "Bố cục \"Title and Content\" có placeholder body ở vùng Bottom dưới tiêu đề." },
        { """{"type":"layout_placeholder_present","layout":"Ảnh","placeholder":"body","region":"right"}""", GradeStatus.Fail, "Placeholder body của bố cục \"Ảnh\" chưa đặt ở vùng Right." },
        { """{"type":"layout_bullet_picture","layout":"Ảnh","image":"bullet.png"}""", GradeStatus.Pass, "Dấu đầu dòng cấp 1 của bố cục \"Ảnh\" dùng hình ảnh." },
        { """{"type":"layout_bullet_picture","layout":"Ảnh","image":"logo.png"}""", GradeStatus.Fail, "Dấu đầu dòng cấp 1 của bố cục \"Ảnh\" dùng ảnh khác logo.png." },
        { """{"type":"slide_background_picture","slide":4,"image":"bg.png","transparency":30}""", GradeStatus.Pass, "Nền slide 4 là hình ảnh đúng yêu cầu." },
        { """{"type":"slide_background_picture","slide":4,"image":"bg.png","transparency":50}""", GradeStatus.Fail, "Độ trong suốt của ảnh nền slide 4 là 30%, cần 50%." },
    };

    /// <summary>
    /// content_preserved and the table and outline checks report every failed condition in one
    /// message, not only the first. slide_inserted_from_file passes on slide 3, which has an
    /// icon.png part with the same name and text as the one in nguon.pptx, and fails on slide 1,
    /// which lacks it. layout_exists "Ảnh" based on "Title and Content" passes because the untyped
    /// idx-1 placeholder counts as body, but the reverse lacks pic. Manual advance comes from
    /// useTimings="0", and portrait notes come from the notes size 6858000 × 9144000.
    /// </summary>
    [Theory]
    [MemberData(nameof(Structure))]
    public void Slide_section_and_layout_checks(string check, GradeStatus status, string message) => Expect(check, status, message);

    /// <summary>
    /// Durations are compared in milliseconds. transition_duration_equals without slides fails only
    /// for slides 2–5: slide 1's medium speed reads as 750 ms, slides 2–4 have no transition, and
    /// slide 5 has p14:dur 2000. slide_transition_is without slides lists slides 1–4, because slide
    /// 5's Vortex sits in the mc:Choice branch. The audio failure lists the fade-in, the loop and
    /// the start in one message.
    /// </summary>
    public static TheoryData<string, GradeStatus, string> Media => new()
    {
        { """{"type":"animation_effect_is","slide":1,"shape":{"text":"Hộp A"},"effect":"Fade"}""", GradeStatus.Pass, "hình chữ \"Hộp A\" có hiệu ứng Fade." },
        { """{"type":"animation_effect_is","slide":1,"shape":{"text":"Hộp A"},"effect":"Fly In"}""", GradeStatus.Fail, "hình chữ \"Hộp A\" có hiệu ứng khác Fly In." },
        { """{"type":"animation_motion_path_is","slide":3,"shape":{"kind":"model3d"},"path":"Lines","only":true}""", GradeStatus.Pass, "hình model3d có đường chuyển động Lines." },
        { """{"type":"animation_motion_path_is","slide":3,"shape":{"kind":"model3d"},"path":"Arcs"}""", GradeStatus.Fail, "hình model3d chưa có đường chuyển động Arcs." },
        { """{"type":"animation_duration_equals","slide":1,"shape":{"text":"Hộp A"},"effect":"Fade","ms":500}""", GradeStatus.Pass, "Thời lượng hiệu ứng là 500 ms." },
        { """{"type":"animation_duration_equals","slide":1,"shape":{"text":"Hộp A"},"ms":1000}""", GradeStatus.Fail, "Thời lượng hiệu ứng là 500 ms, cần 1000 ms." },
        { """{"type":"slide_transition_is","slides":[1],"effect":"Fade"}""", GradeStatus.Pass, "Các slide có hiệu ứng chuyển tiếp Fade." },
        { """{"type":"slide_transition_is","effect":"Vortex"}""", GradeStatus.Fail, "Slide 1, 2, 3, 4 chưa có hiệu ứng chuyển tiếp Vortex." },
        { """{"type":"transition_duration_equals","slides":[{"title":"Kết thúc"}],"ms":2000}""", GradeStatus.Pass, "Thời lượng chuyển tiếp là 2000 ms." },
        { """{"type":"transition_duration_equals","ms":750}""", GradeStatus.Fail, "Slide 2, 3, 4, 5 có thời lượng chuyển tiếp khác 750 ms." },
        { """{"type":"audio_playback_settings","slide":3,"fadeInMs":1000,"start":"click","acrossSlides":true,"loop":true}""", GradeStatus.Pass, "Thiết lập phát âm thanh đúng yêu cầu." },
        { """{"type":"audio_playback_settings","slide":3,"fadeInMs":0,"start":"automatically","loop":false}""", GradeStatus.Fail, "Thiết lập phát âm thanh chưa đúng: fade in là 1000 ms, cần 0 ms; đang đặt lặp lại đến khi dừng (Loop until Stopped); cách bắt đầu là InClickSequence, cần Automatically." },
        { """{"type":"media_inserted","slide":3,"kind":"audio","source":"audio.mp3"}""", GradeStatus.Pass, "slide 3 có âm thanh audio.mp3." },
        { """{"type":"media_inserted","slide":3,"kind":"video"}""", GradeStatus.Fail, "slide 3 chưa có video." },
        { """{"type":"model3d_inserted","slide":3,"source":"model.glb"}""", GradeStatus.Pass, "slide 3 có mô hình 3D." },
        { """{"type":"model3d_inserted","slide":1}""", GradeStatus.Fail, "slide 1 chưa có mô hình 3D." },
        { """{"type":"model3d_view_is","slide":3,"view":"Left"}""", GradeStatus.Pass, "Mô hình 3D trên slide 3 đã đặt góc nhìn Left." },
        { """{"type":"model3d_view_is","slide":3,"view":"Right"}""", GradeStatus.Fail, "Góc nhìn mô hình 3D trên slide 3 chưa phải Right." },
        { """{"type":"smartart_layout_is","slide":3,"layout":"Basic Process"}""", GradeStatus.Pass, "SmartArt trên slide 3 dùng đúng bố cục Basic Process." },
        { """{"type":"smartart_layout_is","slide":3,"layout":"urn:microsoft.com/office/officeart/2005/8/layout/default"}""", GradeStatus.Fail, "SmartArt trên slide 3 dùng bố cục khác (urn:microsoft.com/office/officeart/2005/8/layout/process1)." },
        { """{"type":"smartart_nodes_equal","slide":3,"nodes":["bước 1","Bước 2"],"replacesText":true}""", GradeStatus.Pass, "Các nút SmartArt trên slide 3 đúng thứ tự." },
        { """{"type":"smartart_nodes_equal","slide":3,"nodes":["Bước 2","Bước 1"]}""", GradeStatus.Fail, "Các nút SmartArt trên slide 3 là Bước 1 | Bước 2, cần Bước 2 | Bước 1." },
        { """{"type":"picture_style_matches","slide":1,"shapes":{"kind":"picture"},"style":"Simple Frame, White"}""", GradeStatus.Pass, "Các ảnh đã áp kiểu Simple Frame, White." },
        { """{"type":"picture_style_matches","slide":1,"shapes":{"kind":"picture"},"style":"Soft Edge Rectangle"}""", GradeStatus.Fail, "1 ảnh chưa áp kiểu Soft Edge Rectangle (thiếu ln/noFill; thiếu effectLst/softEdge)." },
        { """{"type":"picture_artistic_effect_is","slide":1,"shapes":{"altText":"Logo công ty"},"effect":"PencilSketch"}""", GradeStatus.Pass, "Các ảnh có hiệu ứng nghệ thuật PencilSketch." },
        { """{"type":"picture_artistic_effect_is","slide":1,"shapes":{"kind":"picture"},"effect":"Blur"}""", GradeStatus.Fail, "1/1 ảnh chưa có hiệu ứng nghệ thuật Blur." },
        { """{"type":"chart_type_is","slide":2,"chartType":"barChart","barDirection":"col","grouping":"clustered"}""", GradeStatus.Pass, "Biểu đồ trên slide 2 đúng loại barChart." },
        { """{"type":"chart_type_is","slide":2,"chartType":"barChart","barDirection":"bar"}""", GradeStatus.Fail, "Biểu đồ trên slide 2 chưa đúng: hướng cột là col." },
        { """{"type":"chart_data_matches","slide":2,"categories":["Q1","Q2"],"series":[{"name":"Doanh thu","values":[10,20.5]}]}""", GradeStatus.Pass, "Dữ liệu biểu đồ khớp yêu cầu." },
        { """{"type":"chart_data_matches","slide":2,"series":[{"name":"Chi phí","values":[10,20]}]}""", GradeStatus.Fail, "Dữ liệu biểu đồ chưa khớp: tên chuỗi là \"Doanh thu\", cần \"Chi phí\"; giá trị chuỗi \"Doanh thu\" là 10, 20.5." },
        { """{"type":"chart_data_table_shown","slide":2,"showKeys":true}""", GradeStatus.Pass, "Biểu đồ hiện bảng dữ liệu đúng yêu cầu." },
        { """{"type":"chart_data_table_shown","slide":2,"showKeys":false}""", GradeStatus.Fail, "Bảng dữ liệu đang hiện khóa chú giải." },
    };

    /// <summary>
    /// The SmartArt nodes come out as Bước 1 | Bước 2, although the connection list holds node 2
    /// first, because those connections carry srcOrd 1 and 0. The 3D view row passes for Left, with
    /// the model rotated ay 5400000, which is 90° in 60000ths of a degree. A picture-style failure
    /// gives the count of pictures missing the style, then names each missing element.
    /// </summary>
    [Theory]
    [MemberData(nameof(Media))]
    public void Animation_media_chart_and_preset_checks(string check, GradeStatus status, string message) => Expect(check, status, message);

    /// <summary>
    /// Print settings are read from the live snapshot. The same check passes or fails according to
    /// Copies alone, and it gives Error both when no snapshot is passed and when the snapshot lacks
    /// its PowerPoint state, with a different message for each.
    /// </summary>
    [Fact]
    public void Print_options_are_read_from_the_live_snapshot_and_without_its_powerpoint_part_the_check_is_an_error()
    {
        // Collate and output match every snapshot built below, so only the copy count decides
        // between Pass and Fail.
        const string check = """{"type":"print_options_equal","copies":2,"collate":true,"output":"notesPages"}""";
        // Builds snapshots that differ only in Copies; CapturedAt is set to the Unix epoch as a
        // fixed value.
        LiveSnapshot Live(int copies) => new()
        {
            CapturedAt = DateTimeOffset.UnixEpoch,
            PowerPoint = new PowerPointLiveState { Print = new PowerPointPrintSettings { Copies = copies, Collate = true, OutputType = "notesPages" } },
        };

        Assert.Equal(GradeStatus.Pass, decks.Grade(check, live: Live(2)).Status);
        // The `is var` pattern matches any value, so it only binds the result to pull Status and
        // Message into a tuple, and the default arm is never taken.
        Assert.Equal((GradeStatus.Fail, "Tùy chọn in chưa đúng: số bản là 1 thay vì 2."), (decks.Grade(check, live: Live(1)) is var f ? (f.Status, f.Message) : default));
        // With no live argument, Grade passes a null LiveSnapshot, which grades as Error, not
        // Fail.
        Assert.Equal((GradeStatus.Error, "Check này cần trạng thái Office lúc chấm (live snapshot) nhưng không có."),
            (decks.Grade(check) is var e ? (e.Status, e.Message) : default));
        // `with` copies the snapshot and clears PowerPoint, so the snapshot exists but has no
        // PowerPoint part to read print options from.
        Assert.Equal((GradeStatus.Error, "Live snapshot không có tùy chọn in của PowerPoint."),
            (decks.Grade(check, live: Live(2) with { PowerPoint = null }) is var w ? (w.Status, w.Message) : default));
    }
}
