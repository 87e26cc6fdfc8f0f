/*
 * Grades one Word check at a time against named sample documents through ExamGrader.Default, and
 * asserts the status and the exact message of the result. Grade writes the work sample as
 * BaoCao.docx, and writes a start copy into a "start" subfolder when one is asked for. It then
 * wraps the check JSON in a one-task package and grades task t1, optionally with a live snapshot.
 * The Checks table gives each check type a passing and a failing row. The Rules table covers
 * locators, units, colours and parameter errors. The start-file theory and the live-snapshot
 * theory drive the branches that need those inputs. Messages are compared word for word, so any
 * change in the grader's wording breaks these rows.
 */
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Tests.Core;

namespace Privaria.Grader.Core.Tests.Word;

/// <summary>Every registered Word check, graded through ExamGrader as the program grades a task.</summary>
public sealed class WordChecksTests : IDisposable
{
    /// <summary>
    /// A fresh folder for each test case, because xUnit builds a new class instance per case. Each
    /// theory row therefore writes into its own folder.
    /// </summary>
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    /// <summary>
    /// The sample is always named BaoCao.docx, the same name the package is given in Grade. The
    /// folder argument is what keeps the start copy from overwriting the work file.
    /// </summary>
    private string Write(string doc, string folder = "")
    {
        (string xml, OoxmlPart[] parts) = WordDocs.Get(doc);
        // Path.Combine("", "BaoCao.docx") is just "BaoCao.docx", so the default empty folder puts
        // the work file at the temp root with no special case. The string that OoxmlBuilder.Docx
        // returns is used as the file entry in the grading input.
        return OoxmlBuilder.Docx(temp.File(Path.Combine(folder, "BaoCao.docx")), xml, parts);
    }

    /// <summary>
    /// check is the raw text of one JSON object and is spliced straight into the checks array, so
    /// it must be a complete, valid check. A null start gives an empty StartFiles list, and live
    /// stays null unless a snapshot is passed.
    /// </summary>
    private CheckResult Grade(string check, string doc, string? start = null, LiveSnapshot? live = null)
    {
        // With $$ the interpolation holes are {{...}}, so single JSON braces stay literal and only
        // {{check}} is replaced. The last argument is itself a JSON string literal, hence the
        // escaped quotes around BaoCao.docx.
        ExamPackage package = GraderTests.Package(ExamApp.Word,
            $$"""[{"taskId":"t1","prompt":{"vi":"T"},"checks":[{{check}}]}]""", "\"BaoCao.docx\"");
        // OutputDir is the same root that holds the work file. StartFiles is built only when a
        // start sample is named, which is how checks that compare with a start file take their
        // other branch.
        var input = new GradingInput
        {
            WorkFiles = [Write(doc)],
            StartFiles = start is null ? [] : [Write(start, "start")],
            OutputDir = temp.Root,
            LiveSnapshot = live,
        };
        // The task holds exactly one check, so Checks[0] is that check's result.
        return ExamGrader.Default.GradeTask(package, "p1", "t1", input).Checks[0];
    }

    /// <summary>
    /// Short aliases that keep the theory rows readable; each row's expected status is one of these
    /// three.
    /// </summary>
    private const GradeStatus Pass = GradeStatus.Pass, Fail = GradeStatus.Fail, Error = GradeStatus.Error;

    /// <summary>Each check type once passing and once failing, grouped by family.</summary>
    public static TheoryData<string, string, GradeStatus, string> Checks => new()
    {
        // Paragraphs, text and styles
        { """{"type":"paragraph_style_is","paragraph":{"text":"Giới thiệu"},"style":"Heading 1"}""", "text", Pass, "Đoạn đã có style Heading 1." },
        { """{"type":"paragraph_style_is","paragraph":{"text":"Nội dung chính"},"style":"Heading 1"}""", "text", Fail, "Đoạn đang có style Normal, cần Heading 1." },
        { """{"type":"paragraph_style_is","paragraph":{"text":"Nội dung chính"},"style":"Normal"}""", "plain", Pass, "Đoạn đã có style Normal." },
        { """{"type":"formatting_cleared","paragraph":{"text":"Nội dung chính"}}""", "text", Pass, "Đã xóa hết định dạng của đoạn." },
        { """{"type":"formatting_cleared","paragraph":{"text":"Đậm"}}""", "text", Fail, "Đoạn vẫn còn định dạng: định dạng chữ b." },
        { """{"type":"paragraph_format_matches","source":{"text":"Nguồn"},"target":{"text":"Đích"}}""", "text", Pass, "Đoạn đích đã có định dạng của đoạn nguồn." },
        { """{"type":"paragraph_format_matches","source":{"text":"Nguồn"},"target":{"text":"Bản mới"}}""", "text", Fail, "Định dạng đoạn chưa giống đoạn nguồn: jc.val (không) ≠ center." },
        { """{"type":"line_spacing_is","paragraphs":{"text":"Giãn dòng"},"rule":"multiple","value":1.5}""", "text", Pass, "Giãn dòng đúng 1.5 lines." },
        { """{"type":"line_spacing_is","paragraphs":{"text":"Giãn dòng"},"rule":"multiple","value":2}""", "text", Fail, "Giãn dòng của đoạn \"Giãn dòng\" là 1.5 lines." },
        { """{"type":"run_style_applied","text":"quan trọng","style":"Strong"}""", "text", Pass, "Đã áp dụng style Strong." },
        { """{"type":"run_style_applied","text":"Bản mới","style":"Strong"}""", "text", Fail, "Chưa áp dụng style Strong cho toàn bộ phần chữ yêu cầu." },
        { """{"type":"text_absent","text":"bản nháp"}""", "text", Pass, "Đã xóa \"bản nháp\" khỏi tài liệu." },
        { """{"type":"text_absent","text":"nội dung"}""", "text", Fail, "Vẫn còn 1 chỗ \"nội dung\"." },
        { """{"type":"text_replaced_all","old":"cũ","new":"mới"}""", "text", Pass, "Đã thay hết \"cũ\" bằng \"mới\"." },
        { """{"type":"text_replaced_all","old":"cũ","new":"mới","expectedCount":2}""", "text", Fail, "Chỉ có 1/2 chỗ \"mới\": có thể đã xóa thay vì thay thế." },
        { """{"type":"text_replaced_all","old":"Nội dung chính","new":"Nội dung"}""", "text", Fail, "Vẫn còn 1 chỗ \"Nội dung chính\" chưa thay." },
        { """{"type":"symbol_inserted","font":"Wingdings","code":"0x4A","paragraph":{"startsWith":"Ký hiệu"},"position":"end"}""", "text", Pass, "Đã chèn ký hiệu Wingdings 0x4A đúng chỗ." },
        { """{"type":"symbol_inserted","font":"Wingdings","code":"0x4A","paragraph":{"startsWith":"Ký hiệu"},"position":"start"}""", "text", Fail, "Chưa có ký hiệu Wingdings 0x4A ở vị trí yêu cầu (đoạn \"Ký hiệu\")." },
        { """{"type":"bookmark_at","name":"Dau","paragraph":{"text":"Nội dung chính"}}""", "text", Pass, "Bookmark \"Dau\" ở đầu đoạn." },
        { """{"type":"bookmark_at","name":"Dau","paragraph":{"text":"Đậm"}}""", "text", Fail, "Bookmark \"Dau\" không nằm ở đầu đoạn yêu cầu mà ở đoạn \"Nội dung chính\"." },
        { """{"type":"hyperlink_inserted","url":"https://example.com","paragraph":{"startsWith":"Xem"}}""", "text", Pass, "Đã chèn liên kết đúng." },
        { """{"type":"hyperlink_inserted","url":"https://example.org","paragraph":{"startsWith":"Xem"}}""", "text", Fail, "Liên kết chưa đúng địa chỉ hoặc vị trí." },
        { """{"type":"citation_placeholder","tag":"Smith2020","paragraph":{"startsWith":"Theo"}}""", "text", Pass, "Đã chèn trích dẫn \"Smith2020\"." },
        { """{"type":"citation_placeholder","tag":"Lee2021","paragraph":{"startsWith":"Theo"}}""", "text", Fail, "Chưa có trích dẫn \"Lee2021\" trong đoạn \"Theo nghiên cứu (Smith)\"." },
        { """{"type":"note_inserted","paragraph":{"startsWith":"Chú thích"},"text":"Nguồn: sách"}""", "text", Pass, "Đã chèn footnote đúng." },
        { """{"type":"note_inserted","kind":"endnote","paragraph":{"startsWith":"Chú thích"},"text":"Nguồn: sách"}""", "text", Fail, "Chưa có endnote trong đoạn \"Chú thích ở đây\"." },
        { """{"type":"notes_converted","to":"endnote"}""", "plain", Pass, "Đã chuyển mọi footnote thành endnote." },
        { """{"type":"notes_converted","to":"endnote"}""", "text", Fail, "Vẫn còn 1 footnote." },
        { """{"type":"comment_resolved","comment":{"anchorText":"xem lại"}}""", "text", Pass, "Đã resolve bình luận gắn với \"xem lại\"." },
        { """{"type":"comment_resolved","comment":{"anchorText":"Nội dung"}}""", "plain", Fail, "Chưa resolve bình luận gắn với \"Nội dung\" (\"Sửa\")." },
        { """{"type":"comment_deleted","comment":{"anchorText":"xem lại"}}""", "plain", Pass, "Đã xóa bình luận gắn với \"xem lại\"." },
        { """{"type":"comment_deleted","comment":{"anchorText":"xem lại"}}""", "text", Fail, "Vẫn còn bình luận gắn với \"xem lại\"." },
        { """{"type":"compat_mode_is"}""", "text", Pass, "Tài liệu đã thoát chế độ tương thích." },
        { """{"type":"compat_mode_is"}""", "plain", Fail, "Tài liệu vẫn ở chế độ tương thích (compatibility mode 12)." },
        { """{"type":"output_file_saved","name":"BaoCao","format":"docx","contains":"nội dung chính"}""", "text", Pass, "Đã lưu \"BaoCao.docx\" đúng định dạng." },
        { """{"type":"output_file_saved","name":"BaoCao","format":"pdf"}""", "text", Fail, "Không thấy tệp \"BaoCao.pdf\" trong thư mục Documents." },
        // Lists
        { """{"type":"list_level_is","paragraph":{"text":"Ý con"},"level":2}""", "lists", Pass, "Mục danh sách ở Level 2." },
        { """{"type":"list_level_is","paragraph":{"text":"Mục hai"},"level":2}""", "lists", Fail, "Mục danh sách đang ở Level 1." },
        { """{"type":"list_numbering_sequence","paragraphs":{"startsWith":"Mục"},"from":1,"to":3}""", "lists", Pass, "Danh sách đánh số 1, 2, 3." },
        { """{"type":"list_numbering_sequence","paragraphs":{"startsWith":"Mục"},"numbers":[1,3,5]}""", "lists", Fail, "Danh sách đang đánh số 1, 2, 3, cần 1, 3, 5." },
        { """{"type":"list_start_value","paragraphs":{"text":"Năm"},"start":5}""", "lists", Pass, "Danh sách bắt đầu từ 5." },
        { """{"type":"list_start_value","paragraphs":{"text":"Mục một"},"start":5}""", "lists", Fail, "Danh sách bắt đầu từ 1, cần 5." },
        { """{"type":"paragraphs_bulleted","paragraphs":{"startsWith":"Chấm"}}""", "lists", Pass, "Các đoạn đã thành danh sách bullet đúng yêu cầu." },
        { """{"type":"paragraphs_bulleted","paragraphs":{"text":"Mục một"}}""", "lists", Fail, "Đoạn \"Mục một\" chưa là danh sách bullet." },
        { """{"type":"bullet_symbol_is","paragraphs":{"startsWith":"Chấm"},"font":"Symbol","code":"0xB7"}""", "lists", Pass, "Bullet đã đổi thành Symbol 0xB7." },
        { """{"type":"bullet_symbol_is","paragraphs":{"startsWith":"Chấm"},"font":"Wingdings","code":"0xB7"}""", "lists", Fail, "Bullet của đoạn \"Chấm một\" chưa là ký hiệu Wingdings 0xB7." },
        // Tables
        { """{"type":"table_header_row"}""", "tables", Pass, "Hàng đầu đã là hàng tiêu đề của bảng." },
        { """{"type":"table_header_row","table":{"index":2}}""", "tables", Fail, "Hàng đầu chưa được đặt làm hàng tiêu đề (Repeat as header row)." },
        { """{"type":"table_sorted","keys":[{"column":"Tên"}]}""", "tables", Pass, "Bảng đã sắp xếp đúng." },
        { """{"type":"table_sorted","keys":[{"columnIndex":2}]}""", "tables", Fail, "Hàng \"Bình | 7\" đứng sai thứ tự." },
        { """{"type":"table_cells_merged","table":{"index":2},"row":1}""", "tables", Pass, "Hàng 1 đã gộp thành một ô." },
        { """{"type":"table_cells_merged","row":1}""", "tables", Fail, "Hàng 1 còn 2 ô." },
        { """{"type":"table_column_width","width":"1in"}""", "tables", Pass, "Mọi cột rộng 1in." },
        { """{"type":"table_column_width","table":{"index":2},"width":"1in"}""", "tables", Fail, "Có cột rộng 2\", cần 1in." },
        { """{"type":"table_rows_distributed"}""", "tables", Pass, "Các hàng đã cao bằng nhau." },
        { """{"type":"table_rows_distributed","table":{"index":2}}""", "tables", Fail, "Các hàng chưa được phân phối đều chiều cao (Distribute Rows)." },
        { """{"type":"table_cell_spacing","spacing":"0.1in"}""", "tables", Pass, "Khoảng cách ô của bảng là 0.1in." },
        { """{"type":"table_cell_spacing","table":{"index":2},"spacing":"0.1in"}""", "tables", Fail, "Bảng chưa đặt khoảng cách giữa các ô." },
        { """{"type":"text_converted_to_table","firstCell":"Tên","cols":2}""", "tables", Pass, "Đã chuyển văn bản thành bảng." },
        { """{"type":"text_converted_to_table","firstCell":"Tên","cols":3}""", "tables", Fail, "Bảng có 2 cột, cần 3." },
        // Drawings
        { """{"type":"alt_text_equals","target":{"kind":"picture"},"text":"Logo"}""", "drawings", Pass, "Alt text của ảnh đúng." },
        { """{"type":"alt_text_equals","target":{"kind":"picture"},"text":"Logo công ty"}""", "drawings", Fail, "Alt text của ảnh là \"Logo\"." },
        { """{"type":"object_wrap_is","target":{"kind":"shape"},"wrap":"square"}""", "drawings", Pass, "hình vẽ đã wrap square." },
        { """{"type":"object_wrap_is","target":{"kind":"textbox"},"wrap":"square"}""", "drawings", Fail, "hộp văn bản đang wrap inFrontOfText, cần square." },
        { """{"type":"textbox_text_equals","text":"Xin chào"}""", "drawings", Pass, "Hộp văn bản có nội dung đúng." },
        { """{"type":"textbox_text_equals","text":"Tạm biệt"}""", "drawings", Fail, "Hộp văn bản chứa \"Xin chào\"." },
        { """{"type":"shape_inserted","preset":"rect","text":"Xin chào"}""", "drawings", Pass, "Đã chèn hình đúng yêu cầu." },
        { """{"type":"shape_inserted","preset":"ellipse"}""", "drawings", Fail, "Hình chưa đúng: chưa có hình ellipse." },
        { """{"type":"picture_border_color","color":{"rgb":"FF0000"}}""", "drawings", Pass, "Viền ảnh màu FF0000." },
        { """{"type":"picture_border_color","color":{"rgb":"0000FF"}}""", "drawings", Fail, "Viền ảnh màu FF0000, cần 0000FF (0000FF)." },
        { """{"type":"picture_artistic_effect","effect":"blur"}""", "drawings", Pass, "Ảnh đã có hiệu ứng blur." },
        { """{"type":"picture_artistic_effect","effect":"glowEdges"}""", "drawings", Fail, "Ảnh chưa có hiệu ứng glowEdges." },
        { """{"type":"model3d_inserted","paragraph":{"startsWith":"Mô hình"}}""", "drawings", Pass, "Đã chèn mô hình 3D đúng chỗ." },
        { """{"type":"model3d_inserted","paragraph":{"text":"Ảnh"}}""", "drawings", Fail, "Mô hình 3D không nằm ở đoạn yêu cầu." },
        // Page layout and sections
        { """{"type":"page_margins","top":"1in","left":"1.25in"}""", "sections", Pass, "Lề trang đúng ở mọi section." },
        { """{"type":"page_margins","top":"0.5in"}""", "sections", Fail, "Lề top của section 1 là 1\", chưa đúng." },
        { """{"type":"page_orientation","orientation":"landscape"}""", "sections", Pass, "Mọi trang đều ngang." },
        { """{"type":"page_orientation","orientation":"portrait"}""", "sections", Fail, "Section 1, 2 chưa dọc." },
        { """{"type":"page_border","width":1,"color":{"auto":true}}""", "sections", Pass, "Viền trang đúng yêu cầu." },
        { """{"type":"page_border","width":3,"color":{"auto":true}}""", "sections", Fail, "Viền trang section 1 chưa đúng: cạnh top dày 1pt." },
        { """{"type":"section_columns","paragraphs":{"startsWith":"Cột"},"count":2}""", "sections", Pass, "Các đoạn đã chia 2 cột đúng yêu cầu." },
        { """{"type":"section_columns","paragraphs":{"startsWith":"Cột"},"count":3}""", "sections", Fail, "Các đoạn đang ở 2 cột, cần 3." },
        { """{"type":"section_break_at","kind":"continuous","afterText":"Cột hai"}""", "sections", Pass, "Đã có ngắt section continuous đúng chỗ." },
        { """{"type":"section_break_at","kind":"nextPage","afterText":"Cột hai"}""", "sections", Fail, "Ngắt section ở đúng chỗ nhưng là loại continuous, cần nextPage." },
        { """{"type":"section_break_at","kind":"nextPage","afterText":"Cột hai"}""", "accents", Pass, "Đã có ngắt section nextPage đúng chỗ." },
        { """{"type":"headers_footers_removed"}""", "plain", Pass, "Đã xóa hết đầu trang, chân trang và watermark." },
        { """{"type":"headers_footers_removed"}""", "headers", Fail, "Vẫn còn nội dung ở đầu trang header1.xml (\"Tiêu đề\"); chân trang footer1.xml (\"Trang 1\")." },
        { """{"type":"header_footer_builtin","kind":"footer","name":"Austin"}""", "headers", Pass, "Đã dùng footer Austin." },
        { """{"type":"header_footer_builtin","kind":"header","name":"Austin"}""", "headers", Fail, "header chưa phải mẫu Austin." },
        // Navigation and design
        { """{"type":"toc_inserted","heading":["Mục lục"]}""", "toc", Pass, "Đã chèn mục lục đúng chỗ." },
        { """{"type":"toc_inserted"}""", "plain", Fail, "Chưa có mục lục." },
        { """{"type":"toc_levels","to":3}""", "toc", Pass, "Mục lục hiển thị cấp 1-3." },
        { """{"type":"toc_levels","to":2}""", "toc", Fail, "Mục lục đang hiển thị cấp 1-3, cần 1-2." },
        { """{"type":"style_set_applied","name":"Shaded"}""", "design", Pass, "Đã áp dụng bộ style Shaded." },
        { """{"type":"style_set_applied","name":"Lines (Simple)"}""", "design", Fail, "Chưa áp dụng bộ style Lines (Simple) (12/30 thuộc tính khác, ví dụ Title/p.shd.fill)." },
        { """{"type":"text_effect_matches","text":"Hiệu ứng","galleryItem":3}""", "design", Pass, "Chữ đã có hiệu ứng mẫu 3." },
        { """{"type":"text_effect_matches","text":"Hiệu ứng","galleryItem":1}""", "design", Fail, "Chữ chưa có hiệu ứng mẫu 1 của Text Effects." },
    };

    /// <summary>The rules the checks rest on: locators, numbering, style chains, colours, units and parameter checks.</summary>
    public static TheoryData<string, string, GradeStatus, string> Rules => new()
    {
        // Paragraph locators: text matching, negative indexes, sections closed by the next heading.
        { """{"type":"paragraph_style_is","paragraph":{"startsWith":"kết"},"style":"Heading1"}""", "text", Pass, "Đoạn đã có style Heading1." },
        { """{"type":"paragraph_style_is","paragraph":{"index":-2},"style":"Heading 1"}""", "text", Pass, "Đoạn đã có style Heading 1." },
        { """{"type":"paragraph_style_is","paragraph":{"section":"Giới thiệu","index":-1},"style":"Heading 1"}""", "text", Fail, "Đoạn đang có style Normal, cần Heading 1." },
        { """{"type":"paragraph_style_is","paragraph":{"heading":"Phụ lục"},"style":"Normal"}""", "text", Fail, "Không tìm thấy tiêu đề \"Phụ lục\" trong tài liệu." },
        { """{"type":"paragraph_style_is","paragraph":{"contains":"không có"},"style":"Normal"}""", "text", Fail, "Không tìm thấy đoạn \"không có\"." },
        { """{"type":"paragraph_style_is","paragraph":{"index":0},"style":"Normal"}""", "text", Error, "Tham số của check không hợp lệ, cần sửa đề: paragraph.index is 1-based (negative counts from the end)" },
        { """{"type":"paragraph_style_is","paragraph":{"page":1},"style":"Normal"}""", "text", Error, "Tham số của check không hợp lệ, cần sửa đề: page is read only by toc_inserted (it needs the live snapshot)" },
        // Table locators.
        { """{"type":"table_header_row","table":{"firstCell":"tên"}}""", "tables", Pass, "Hàng đầu đã là hàng tiêu đề của bảng." },
        { """{"type":"table_header_row","table":{"index":-1}}""", "tables", Fail, "Hàng đầu chưa được đặt làm hàng tiêu đề (Repeat as header row)." },
        { """{"type":"table_header_row","table":{"index":3}}""", "tables", Fail, "Không tìm thấy thứ 3." },
        // Numbering: a sub-level restarts, bullets carry no number.
        { """{"type":"list_numbering_sequence","paragraphs":{"text":"Ý con"},"numbers":[1]}""", "lists", Pass, "Danh sách đánh số 1." },
        { """{"type":"list_numbering_sequence","paragraphs":{"startsWith":"Chấm"},"numbers":[]}""", "lists", Pass, "Danh sách đánh số ." },
        // Style resolution: the document defaults, for a located paragraph and for the last ones.
        { """{"type":"line_spacing_is","paragraphs":{"text":"Nội dung chính"},"rule":"multiple","value":1.08}""", "text", Pass, "Giãn dòng đúng 1.08 lines." },
        { """{"type":"line_spacing_is","last":1,"rule":"multiple","value":1.08}""", "text", Pass, "Giãn dòng đúng 1.08 lines." },
        // Colours: theme slots, shades, automatic.
        { """{"type":"picture_border_color","color":{"theme":"accent1"}}""", "themed", Pass, "Viền ảnh màu accent1." },
        { """{"type":"picture_border_color","color":{"rgb":"4472C4"}}""", "themed", Pass, "Viền ảnh màu 4472C4." },
        { """{"type":"picture_border_color","color":{"theme":"accent1","darker":50}}""", "themed", Fail, "Viền ảnh màu 4472C4, cần accent1, Darker 50% (203965)." },
        { """{"type":"page_border","width":1,"color":{"theme":"accent1"}}""", "sections", Fail, "Viền trang section 1 chưa đúng: cạnh top màu Automatic." },
        // Units: lengths in cm and pt; an unreadable length is the paper's fault.
        { """{"type":"page_margins","left":"3.175cm","top":"72pt"}""", "sections", Pass, "Lề trang đúng ở mọi section." },
        { """{"type":"page_margins","top":"abc"}""", "sections", Error, "Tham số của check không hợp lệ, cần sửa đề: top 'abc' is not a length such as 1.25in, 0.5\", 2.54cm or 14pt" },
        // Parameter checks.
        { """{"type":"table_sorted","keys":[{"columnIndex":0}]}""", "tables", Error, "Tham số của check không hợp lệ, cần sửa đề: columnIndex is 1-based" },
        { """{"type":"text_converted_to_table","firstCell":"Tên","cols":0}""", "tables", Error, "Tham số của check không hợp lệ, cần sửa đề: cols must be at least 1" },
        { """{"type":"page_orientation","orientation":"landscape","page":1}""", "sections", Error, "Check này cần trạng thái Office lúc chấm (live snapshot) nhưng không có." },
        { """{"type":"toc_inserted","page":0}""", "toc", Error, "Tham số của check không hợp lệ, cần sửa đề: page is 1-based (-1 is the last page)" },
    };

    /// <summary>
    /// Runs the Rules rows with no start file and no snapshot. Locator indexes are 1-based and a
    /// negative index counts from the end, so index -2 finds the next-to-last paragraph. Index 0, a
    /// page given to any check other than toc_inserted, columnIndex 0, cols 0, page 0 and an
    /// unreadable length all end in Error with a message asking for the paper to be fixed. A
    /// locator that finds nothing, such as a missing heading or table 3 of two, ends in Fail
    /// instead.
    /// </summary>
    [Theory]
    [MemberData(nameof(Rules))]
    public void Word_rule_decides_the_grade(string check, string doc, GradeStatus status, string message)
    {
        // The unit rows rest on exact conversions: 3.175cm is 3.175 / 2.54 = 1.25in, matching the
        // 1.25in left margin of the Checks row, and 72pt is 72 / 72 = 1in, matching the 1" top
        // margin the failing Checks row reports for section 1.
        CheckResult result = Grade(check, doc);

        // Status and message are compared as one tuple, so a failing row reports both values at
        // once.
        Assert.Equal((status, message), (result.Status, result.Message));
    }

    /// <summary>Checks that compare with the start file, grouped by their branch.</summary>
    [Theory]
    [InlineData("""{"type":"text_converted_to_table","firstCell":"Tên","cols":2}""", "tables", "tabbed", Pass, "Đã chuyển văn bản thành bảng.")]
    [InlineData("""{"type":"text_converted_to_table","firstCell":"Tên","cols":2,"rows":2}""", "tables", "tabbed", Fail, "Bảng có 3 hàng, cần 2.")]
    [InlineData("""{"type":"text_converted_to_table","firstCell":"Tên","cols":2,"rows":3}""", "tables", "tabbed4", Pass, "Đã chuyển văn bản thành bảng.")]
    [InlineData("""{"type":"notes_converted","to":"endnote"}""", "plain", "text", Pass, "Đã chuyển mọi footnote thành endnote.")]
    [InlineData("""{"type":"comment_deleted","comment":{"anchorText":"xem lại"}}""", "plain", "text", Fail, "Nội dung của bình luận gắn với \"xem lại\" vẫn còn trong tài liệu.")]
    [InlineData("""{"type":"shape_inserted","preset":"rect"}""", "drawings", "drawings", Fail, "Chưa chèn hình rect mới.")]
    [InlineData("""{"type":"shape_inserted","preset":"rect","text":"Ghi chú"}""", "note", "themed", Pass, "Đã chèn hình đúng yêu cầu.")]
    [InlineData("""{"type":"text_absent","text":"Đậm"}""", "plain", "text", Pass, "Đã xóa \"Đậm\" khỏi tài liệu.")]
    [InlineData("""{"type":"text_absent","text":"An","wholeWord":true}""", "accents", "lan", Pass, "Đã xóa \"An\" khỏi tài liệu.")]
    [InlineData("""{"type":"table_sorted","keys":[{"column":"Tên"}]}""", "tables", "tables", Pass, "Bảng đã sắp xếp đúng.")]
    public void Word_check_compares_with_the_start_file(string check, string doc, string start, GradeStatus status, string message)
    {
        // Grades with the start sample written under start/BaoCao.docx. The same rect shape in
        // both the start and the work document fails as "not a new shape". A comment removed from
        // "plain" fails because its content is still present in the text. text_converted_to_table
        // with rows 2 fails against the tabbed start, since the table has 3 rows, while rows 3
        // passes against tabbed4.
        CheckResult result = Grade(check, doc, start);

        // Each row names both a work and a start sample, so this theory cannot pass a null start.
        Assert.Equal((status, message), (result.Status, result.Message));
    }

    /// <summary>
    /// PageCount is the highest page given, and ParagraphPages holds one page number per paragraph
    /// in order. At least one page is needed, because Max throws on an empty sequence. CapturedAt
    /// is fixed at the Unix epoch so that no row depends on the clock.
    /// </summary>
    private static LiveSnapshot Pages(params int[] pages) => new()
    {
        CapturedAt = DateTimeOffset.UnixEpoch,
        Word = new WordLiveState { PageCount = pages.Max(), ParagraphPages = pages },
    };

    /// <summary>The page rules read the live snapshot: one page per paragraph, the last page by -1.</summary>
    [Theory]
    [InlineData("""{"type":"page_orientation","orientation":"landscape","page":1,"others":"any"}""", "sections", Pass, "Trang 1 đã ngang.")]
    [InlineData("""{"type":"page_orientation","orientation":"landscape","page":1}""", "sections", Fail, "Không chỉ trang 1 mà cả trang 2 cũng ngang.")]
    [InlineData("""{"type":"page_orientation","orientation":"landscape","page":3}""", "sections", Fail, "Tài liệu không có trang 3 (có 2 trang).")]
    [InlineData("""{"type":"toc_inserted","page":1}""", "toc", Pass, "Đã chèn mục lục đúng chỗ.")]
    [InlineData("""{"type":"toc_inserted","page":-1}""", "toc", Fail, "Mục lục chưa đúng: mục lục bắt đầu ở trang 1.")]
    [InlineData("""{"type":"toc_inserted","after":{"text":"Mục lục"}}""", "toc", Fail, "Mục lục chưa đúng: mục lục không nằm ngay sau đoạn \"Mục lục\".")]
    public void Word_page_rule_reads_the_live_snapshot(string check, string doc, GradeStatus status, string message)
    {
        // Pages(1, 1, 2) puts the first two paragraphs on page 1 and the third on page 2, so the
        // document has 2 pages. A page 3 request therefore fails with "có 2 trang", and page -1
        // means page 2, where the table of contents, starting on page 1, is not found. Without
        // "others":"any", page 1 fails because page 2 is landscape too.
        CheckResult result = Grade(check, doc, live: Pages(1, 1, 2));

        // The same tuple comparison of status and message as in the other theories.
        Assert.Equal((status, message), (result.Status, result.Message));
    }

    /// <summary>
    /// Runs every Checks row with an empty StartFiles list and no snapshot, so each check grades
    /// the work file on its own. The second value names the WordDocs sample, and most check types
    /// take both rows from the same sample. A few switch samples to flip the result, for example
    /// compat_mode_is passes on "text" and fails on "plain" at compatibility mode 12.
    /// section_break_at passes on "accents" with the same parameters that fail on "sections".
    /// </summary>
    [Theory]
    [MemberData(nameof(Checks))]
    public void Word_check_grades_its_document(string check, string doc, GradeStatus status, string message)
    {
        // Unlike the start-file theory, notes_converted here passes on "plain" and fails on "text"
        // by counting the footnotes left, because there is no start file to compare with.
        CheckResult result = Grade(check, doc);

        // A failing row's message tells which check and which sample disagree, since every row
        // carries its own expected wording.
        Assert.Equal((status, message), (result.Status, result.Message));
    }
}
