/*
 * Runs every registered Excel check end to end, once with a passing workbook and once with a
 * failing one. Each case builds a small workbook with the Book helpers and saves it into a
 * temporary folder. Grade wraps the check's JSON in a one-task Excel exam package and grades it
 * through ExamGrader.Default. The tests then compare the single check's status and Vietnamese
 * message against the expected pair. The TheoryData properties hold one row per case, grouped by
 * family: check JSON, work book, optional start book, expected status and expected message. A
 * separate theory feeds malformed parameters and expects an Error result that lists the problems.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Tests.Core;
using static Privaria.Grader.Core.Tests.Excel.Book;

namespace Privaria.Grader.Core.Tests.Excel;

/// <summary>Every registered Excel check, graded through ExamGrader once passing and once failing, by family.</summary>
public sealed class ExcelCheckTests : IDisposable
{
    /// <summary>
    /// One folder per test instance; xUnit builds a fresh instance for each case, so saved
    /// workbooks never mix between cases. Every file written by Grade through Run lives here.
    /// </summary>
    private readonly TempFolder temp = new();

    /// <summary>
    /// xUnit calls this after each test because the class implements IDisposable, which releases
    /// the folder holding that test's saved workbooks.
    /// </summary>
    public void Dispose() => temp.Dispose();

    /// <summary>Grades one check on the work book, with the start book (or the work book) as the start file.</summary>
    internal static CheckResult Grade(TempFolder temp, string check, Book work, Book? start = null)
    {
        // A new GUID in the name, formatted "N" as 32 hex digits without hyphens, keeps the work
        // and start files distinct when one call saves both.
        string workPath = work.Save(temp.File($"work-{Guid.NewGuid():N}.xlsx"));
        // With no start book, the start file is the work file itself, so checks that compare start
        // against work see two identical books. The failing cells_shifted_up case relies on this:
        // nothing has moved, so A2 to A4 are reported wrong.
        string startPath = start?.Save(temp.File($"start-{Guid.NewGuid():N}.xlsx")) ?? workPath;
        // The $$ raw string makes single braces literal JSON, and only {{check}} is interpolated.
        // The result is one task "t1" whose checks array holds exactly the given check JSON, in an
        // Excel-app package.
        ExamPackage package = GraderTests.Package(ExamApp.Excel,
            $$"""[{"taskId":"t1","prompt":{"vi":"T"},"checks":[{{check}}]}]""", "\"a.xlsx\"");
        // The checks array has one entry, so Checks[0] is the result under test. The method is
        // internal and static so other test classes can reuse it with their own TempFolder.
        return ExamGrader.Default.GradeTask(package, "p1", "t1",
            new GradingInput { WorkFiles = [workPath], StartFiles = [startPath], OutputDir = "" }).Checks[0];
    }

    /// <summary>
    /// Shared body of every family theory: grade one row and compare its outcome.
    /// </summary>
    private void Run(string check, Book work, Book? start, GradeStatus status, string message)
    {
        CheckResult result = Grade(temp, check, work, start);
        // Comparing a tuple makes a failure show the expected and actual status and message
        // together, instead of stopping at the first mismatch.
        Assert.Equal((status, message), (result.Status, result.Message));
    }

    // ---- shared workbooks ----

    private static Book Sheet(string cells, string extra = "") => Of(Data(cells.Split(',')) + extra);
    /// <summary>
    /// Formula specs carry the value the grader reads back after the bar; the B3 failure message
    /// reports "6". C2 has no cell reference, C3 fixes B1 with dollar signs, and D1 uses the
    /// defined name Rate, which points at S!$B$1. The check asking for "rate" still passes, so name
    /// matching ignores case.
    /// </summary>
    private static Book Calc => Sheet("A1=x,B1=2,B2=3,B3==B1*B2|6,C1==SUM(B1:B2)|5,C2==2*3|6,C3==$B$1*B2|6,D1==B2*Rate|6")
        .Names("<definedName name=\"Rate\">S!$B$1</definedName>");

    /// <summary>
    /// The cases pick a cellXfs index with "#n" after the cell address. #1 is the bold font that
    /// also uses the Good cell style, #2 centres text, and #3 applies number format 164,
    /// "#,##0.00". Dxf 0 holds the fill and font colours that the CellIs rule refers to.
    /// </summary>
    private const string Styles =
        "<numFmts count=\"1\"><numFmt numFmtId=\"164\" formatCode=\"#,##0.00\"/></numFmts>" +
        "<fonts count=\"2\"><font><sz val=\"11\"/></font><font><b/><sz val=\"11\"/></font></fonts>" +
        "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>" +
        "<borders count=\"1\"><border/></borders>" +
        "<cellStyleXfs count=\"2\"><xf/><xf/></cellStyleXfs>" +
        "<cellXfs count=\"4\"><xf xfId=\"0\"/><xf fontId=\"1\" xfId=\"1\"/><xf xfId=\"0\"><alignment horizontal=\"center\"/></xf><xf numFmtId=\"164\" xfId=\"0\"/></cellXfs>" +
        "<cellStyles count=\"2\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/><cellStyle name=\"Good\" xfId=\"1\" builtinId=\"26\"/></cellStyles>" +
        "<dxfs count=\"1\"><dxf><font><color rgb=\"FF9C0006\"/></font><fill><patternFill><bgColor rgb=\"FFFFC7CE\"/></patternFill></fill></dxf></dxfs>";
    /// <summary>
    /// Cells built here can refer to the style indices above; Sheet alone has no styles part.
    /// </summary>
    private static Book Styled(string cells, string extra = "") => Sheet(cells, extra).Styles(Styles);

    /// <summary>
    /// A single cellIs rule, greater than 5 on B1:B3, formatted with dxf 0. The preset check
    /// accepts it as light-red-fill-dark-red-text and rejects it as green-fill-dark-green-text.
    /// </summary>
    private const string CellIs = "<conditionalFormatting sqref=\"B1:B3\"><cfRule type=\"cellIs\" dxfId=\"0\" priority=\"1\" operator=\"greaterThan\"><formula>5</formula></cfRule></conditionalFormatting>";
    /// <summary>
    /// A single iconSet rule on B1:B3 with three percent thresholds. Because it is one rule, the
    /// cf_none failure reports 1 rule left. The check asking for "3arrows" passes against
    /// "3Arrows", so the set name is matched without regard to case.
    /// </summary>
    private const string IconSet = "<conditionalFormatting sqref=\"B1:B3\"><cfRule type=\"iconSet\" priority=\"1\"><iconSet iconSet=\"3Arrows\"><cfvo type=\"percent\" val=\"0\"/><cfvo type=\"percent\" val=\"33\"/><cfvo type=\"percent\" val=\"67\"/></iconSet></cfRule></conditionalFormatting>";

    /// <summary>
    /// Builds the shared Name/Qty sheet. Row 1 is the header, and each "name:qty" item becomes row
    /// i + 2. The default gives An 3 in row 2, Binh 1 in row 3 and Cuong 2 in row 4, which is why
    /// most tables span A1:B4. Every item must contain a colon, because pair[1] is read
    /// unconditionally.
    /// </summary>
    private static Book Names(string rows = "An:3,Binh:1,Cuong:2", string? table = null, string attributes = "", string inner = "", string columns = "Name,Qty")
    {
        var cells = new List<string> { "A1=Name", "B1=Qty" };
        string[] items = rows.Split(',');
        for (int i = 0; i < items.Length; i++)
        {
            string[] pair = items[i].Split(':');
            cells.Add($"A{i + 2}={pair[0]}");
            // An empty quantity leaves that row's B cell out. An empty name, as in ":6", still
            // writes an A cell with empty text.
            if (pair[1].Length > 0) cells.Add($"B{i + 2}={pair[1]}");
        }
        var book = Of(Data([.. cells]));
        // Without a table range the cells stay a plain range. Otherwise a table is laid over them
        // with the given column names, extra table attributes and inner XML. A column name such as
        // "Qty|sum" is used where a totals-row function is wanted.
        return table is null ? book : book.Table(table, columns, attributes, inner);
    }

    /// <summary>
    /// A column chart with one series named Qty, taking values from S!$B$2:$B$4 and categories from
    /// S!$A$2:$A$4, the pair echoed in the chart_data_range failure message. The default "after"
    /// XML puts the legend on the right; passing "" drops it. Label, title and value-axis XML are
    /// spliced in where each case needs them.
    /// </summary>
    private static string Chart(string plotExtra = "", string labels = "", string after = "<c:legend><c:legendPos val=\"r\"/></c:legend>",
        string title = "", string valAxis = "") =>
        ChartXml(Columns(Ser("Qty", "S!$B$2:$B$4", "S!$A$2:$A$4", labels), valAxis: valAxis) + plotExtra, after, title);

    /// <summary>
    /// Places the chart on the default Name/Qty sheet at the given column and row 1. It can carry
    /// alt text and a colour palette number, each left out when null.
    /// </summary>
    private static Book Charted(string chart, int column = 4, string? descr = null, int? colors = null) =>
        Names().Chart(chart, column, 1, descr, colors);

    // ---- families ----

    public static TheoryData<string, Book, Book?, GradeStatus, string> CellsAndFormulas => new()
    {
        { """{"type":"cell_value_equals","sheet":"S","range":"B3","compute":"B1*B2"}""", Calc, null, GradeStatus.Pass, "Giá trị các ô B3 đúng." },
        { """{"type":"cell_value_equals","sheet":"S","range":"B3","expected":7}""", Calc, null, GradeStatus.Fail, "Giá trị chưa đúng ở B3: ô B3 là \"6\", cần \"7\"." },
        { """{"type":"range_values_equal","sheet":"S","range":"A1:B2","values":[["x",2],[null,3]]}""", Calc, null, GradeStatus.Pass, "Nội dung vùng A1:B2 đúng." },
        { """{"type":"range_values_equal","sheet":"S","range":"A1:B2","values":[["X",2],[null,4]]}""", Calc, null, GradeStatus.Fail, "Nội dung chưa đúng ở A1, B2: ô A1 là \"x\", cần \"X\"." },
        { """{"type":"cell_has_formula","sheet":"S","range":"B3:C3"}""", Calc, null, GradeStatus.Pass, "Các ô B3:C3 đều có công thức." },
        { """{"type":"cell_has_formula","sheet":"S","range":"B1:B3"}""", Calc, null, GradeStatus.Fail, "Ô B1, B2 chưa có công thức." },
        { """{"type":"formula_uses_name","sheet":"S","range":"D1","names":["rate"]}""", Calc, null, GradeStatus.Pass, "Công thức dùng tên vùng rate." },
        { """{"type":"formula_uses_name","sheet":"S","range":"D1","names":["Tax"]}""", Calc, null, GradeStatus.Fail, "Công thức ở D1 chưa dùng đủ tên vùng Tax." },
        { """{"type":"formula_has_no_cell_ref","sheet":"S","range":"C2"}""", Calc, null, GradeStatus.Pass, "Công thức không dùng tham chiếu ô." },
        { """{"type":"formula_has_no_cell_ref","sheet":"S","range":"B3"}""", Calc, null, GradeStatus.Fail, "Ô B3 chưa có công thức hoặc công thức còn tham chiếu ô." },
        { """{"type":"formula_refs_absolute","sheet":"S","range":"C3","ref":"B1","requireDollar":true}""", Calc, null, GradeStatus.Pass, "Công thức tham chiếu cố định tới ô B1." },
        { """{"type":"formula_refs_absolute","sheet":"S","range":"B3","ref":"B1","requireDollar":true}""", Calc, null, GradeStatus.Fail, "Công thức ở B3 không tham chiếu tới ô B1." },
        { """{"type":"formula_uses_function","sheet":"S","range":"C1","functions":["AVERAGE|sum"]}""", Calc, null, GradeStatus.Pass, "Công thức trong C1 dùng AVERAGE|sum." },
        { """{"type":"formula_uses_function","sheet":"S","range":"C1","functions":["MAX"]}""", Calc, null, GradeStatus.Fail, "Ô C1 chưa có công thức dùng MAX." },
    };

    /// <summary>
    /// Each check type has a passing row and a failing row. For column width, a stored 20.7109375
    /// satisfies a request for 20, while column C, which has no col entry, fails as still at its
    /// default width.
    /// </summary>
    public static TheoryData<string, Book, Book?, GradeStatus, string> Formatting => new()
    {
        { """{"type":"cell_alignment","sheet":"S","range":"A1","horizontal":"center"}""", Styled("A1#2=x"), null, GradeStatus.Pass, "Căn lề các ô A1 đúng yêu cầu." },
        { """{"type":"cell_alignment","sheet":"S","range":"A1","horizontal":"right"}""", Styled("A1#2=x"), null, GradeStatus.Fail, "Căn lề chưa đúng ở A1." },
        { """{"type":"cell_style_is","sheet":"S","range":"A1","style":"Good"}""", Styled("A1#1=x"), null, GradeStatus.Pass, "Các ô A1 dùng kiểu Good." },
        { """{"type":"cell_style_is","sheet":"S","range":"A1:A2","style":"Good"}""", Styled("A1#1=x,A2=y"), null, GradeStatus.Fail, "Ô A2 chưa dùng kiểu Good." },
        { """{"type":"format_matches_cell","sheet":"S","range":"B1","sourceRange":"A1"}""", Styled("A1#1=x,B1#1=y"), null, GradeStatus.Pass, "Định dạng B1 giống A1 trên 'S'." },
        { """{"type":"format_matches_cell","sheet":"S","range":"B1","sourceRange":"A1"}""", Styled("A1#1=x,B1=y"), null, GradeStatus.Fail, "Định dạng ô B1 chưa giống ô nguồn (phông chữ)." },
        { """{"type":"number_format_decimals","sheet":"S","range":"A1","decimals":2}""", Styled("A1#3=1.5"), null, GradeStatus.Pass, "Các ô A1 hiển thị 2 chữ số thập phân." },
        { """{"type":"number_format_decimals","sheet":"S","range":"A1","decimals":1}""", Styled("A1#3=1.5"), null, GradeStatus.Fail, "Ô A1 chưa hiển thị 1 chữ số thập phân (định dạng \"#,##0.00\")." },
        { """{"type":"column_width_equals","sheet":"S","columns":"B","width":20}""", Of("<cols><col min=\"2\" max=\"2\" width=\"20.7109375\" customWidth=\"1\"/></cols><sheetData/>"), null, GradeStatus.Pass, "Cột B rộng 20." },
        { """{"type":"column_width_equals","sheet":"S","columns":"B:C","width":20}""", Of("<cols><col min=\"2\" max=\"2\" width=\"20.7109375\" customWidth=\"1\"/></cols><sheetData/>"), null, GradeStatus.Fail, "Cột C chưa rộng đúng 20 (hiện mặc định)." },
        { """{"type":"cf_none","sheet":"S"}""", Sheet("B1=1"), null, GradeStatus.Pass, "Trang tính 'S' không còn định dạng có điều kiện." },
        { """{"type":"cf_none","sheet":"S"}""", Sheet("B1=1", IconSet), null, GradeStatus.Fail, "Trang tính 'S' vẫn còn 1 quy tắc định dạng có điều kiện." },
        { """{"type":"cf_iconset","sheet":"S","range":"B1:B3","iconSet":"3arrows"}""", Sheet("B1=1", IconSet), null, GradeStatus.Pass, "Vùng B1:B3 có định dạng biểu tượng 3arrows." },
        { """{"type":"cf_iconset","sheet":"S","range":"B1:B3","iconSet":"5Rating"}""", Sheet("B1=1", IconSet), null, GradeStatus.Fail, "Vùng B1:B3 đang dùng bộ biểu tượng 3Arrows, cần 5Rating." },
        { """{"type":"cf_cell_is_preset","sheet":"S","range":"B1:B3","operator":"greaterThan","values":["5"],"preset":"light-red-fill-dark-red-text"}""", Styled("B1=1", CellIs), null, GradeStatus.Pass, "Vùng B1:B3 được tô theo quy tắc greaterThan 5 với định dạng light-red-fill-dark-red-text." },
        { """{"type":"cf_cell_is_preset","sheet":"S","range":"B1:B3","operator":"greaterThan","values":["5"],"preset":"green-fill-dark-green-text"}""", Styled("B1=1", CellIs), null, GradeStatus.Fail, "Quy tắc đúng điều kiện nhưng định dạng chưa phải green-fill-dark-green-text." },
        { """{"type":"theme_is","name":"office theme"}""", Sheet("A1=x").Theme("Office Theme"), null, GradeStatus.Pass, "Sổ làm việc dùng theme office theme." },
        { """{"type":"theme_is","name":"Facet"}""", Sheet("A1=x").Theme("Office Theme"), null, GradeStatus.Fail, "Sổ làm việc đang dùng theme 'Office Theme', chưa phải Facet." },
    };

    /// <summary>
    /// A pane split after one row with no column split, which the freeze check reports as 1 row and
    /// 0 columns.
    /// </summary>
    private const string Frozen = "<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"1\" topLeftCell=\"A2\" state=\"frozen\"/></sheetView></sheetViews>";
    /// <summary>
    /// One sparkline group of kind "column" that draws S!B1:B3 into D1. The pass case asks for
    /// exactly that, and the failure differs only in asking for "line".
    /// </summary>
    private const string Sparklines = "<extLst><ext uri=\"{05C60535-1F16-4fd2-B633-F4F36F0B64E0}\"><x14:sparklineGroups><x14:sparklineGroup type=\"column\"><x14:sparklines>" +
        "<x14:sparkline><xm:f>S!B1:B3</xm:f><xm:sqref>D1</xm:sqref></x14:sparkline></x14:sparklines></x14:sparklineGroup></x14:sparklineGroups></ext></extLst>";

    /// <summary>
    /// For print_area, the workbook-level name _xlnm.Print_Area is bound to the first sheet by
    /// localSheetId 0. In the passing cells_shifted_up row, start a,b,c,d becomes work a,c,d, so A2
    /// was deleted and everything below moved up one. For the hyperlink, the requested URL differs
    /// from the stored target only in scheme case and a trailing slash, and it still passes.
    /// </summary>
    public static TheoryData<string, Book, Book?, GradeStatus, string> SheetLayout => new()
    {
        { """{"type":"freeze_panes","sheet":"S","ySplit":1}""", Of(Frozen + "<sheetData/>"), null, GradeStatus.Pass, "Đã cố định 1 dòng, 0 cột trên 'S'." },
        { """{"type":"freeze_panes","sheet":"S","ySplit":2,"xSplit":1}""", Of(Frozen + "<sheetData/>"), null, GradeStatus.Fail, "Đang cố định 1 dòng, 0 cột, cần 2 dòng, 1 cột." },
        { """{"type":"print_area","sheet":"S","range":"A1:B4"}""", Names().Names("<definedName name=\"_xlnm.Print_Area\" localSheetId=\"0\">S!$A$1:$B$4</definedName>"), null, GradeStatus.Pass, "Vùng in của 'S' là A1:B4." },
        { """{"type":"print_area","sheet":"S","range":"A1:C4"}""", Names().Names("<definedName name=\"_xlnm.Print_Area\" localSheetId=\"0\">S!$A$1:$B$4</definedName>"), null, GradeStatus.Fail, "Vùng in của 'S' đang là S!$A$1:$B$4, cần A1:C4." },
        { """{"type":"show_formulas","sheet":"S"}""", Of("<sheetViews><sheetView showFormulas=\"1\" workbookViewId=\"0\"/></sheetViews><sheetData/>"), null, GradeStatus.Pass, "Trang tính 'S' hiện công thức." },
        { """{"type":"show_formulas","sheet":"S"}""", Names(), null, GradeStatus.Fail, "Trang tính 'S' đang hiện giá trị, cần hiện công thức." },
        { """{"type":"no_hidden_rows_cols"}""", Names(), null, GradeStatus.Pass, "Sổ làm việc không còn hàng hoặc cột ẩn." },
        { """{"type":"no_hidden_rows_cols","sheets":null}""", Of("<cols><col min=\"3\" max=\"4\" hidden=\"1\"/></cols><sheetData/>"), null, GradeStatus.Fail, "Vẫn còn hàng/cột ẩn: 'S' cột C:D." },
        { """{"type":"cells_shifted_up","sheet":"S","range":"A2"}""", Sheet("A1=a,A2=c,A3=d"), Sheet("A1=a,A2=b,A3=c,A4=d"), GradeStatus.Pass, "Đã xóa A2 và dịch các ô bên dưới lên đúng vị trí." },
        { """{"type":"cells_shifted_up","sheet":"S","range":"A2"}""", Sheet("A1=a,A2=b,A3=c,A4=d"), null, GradeStatus.Fail, "Các ô chưa được dịch lên đúng (sai ở A2, A3, A4)." },
        { """{"type":"hyperlink","sheet":"S","cell":"A1","url":"HTTPS://example.com"}""", Sheet("A1=Web", "<hyperlinks><hyperlink ref=\"A1\" r:id=\"rIdH\"/></hyperlinks>").Link("rIdH", "https://example.com/"), null, GradeStatus.Pass, "Ô A1 có siêu liên kết đúng." },
        { """{"type":"hyperlink","sheet":"S","cell":"A1","location":"S!B2"}""", Sheet("A1=Web", "<hyperlinks><hyperlink ref=\"A1\" location=\"S!A1\"/></hyperlinks>"), null, GradeStatus.Fail, "Siêu liên kết ở A1 trỏ tới 'S!A1', chưa đúng." },
        { """{"type":"sparkline_group","sheet":"S","range":"D1","source":"S!B1:B3","kind":"column"}""", Sheet("B1=1", Sparklines), null, GradeStatus.Pass, "Các ô D1 có sparkline Column đúng dữ liệu." },
        { """{"type":"sparkline_group","sheet":"S","range":"D1","source":"S!B1:B3","kind":"line"}""", Sheet("B1=1", Sparklines), null, GradeStatus.Fail, "Ô D1 chưa có sparkline Line lấy dữ liệu đúng." },
    };

    /// <summary>
    /// An autofilter over the table that keeps Name equal to An. The passing case also hides rows 3
    /// and 4 (Binh and Cuong), so only An's row stays visible. The check asks for "an", so the
    /// filter value is matched without regard to case.
    /// </summary>
    private const string Filter = "<autoFilter ref=\"A1:B4\"><filterColumn colId=\"0\"><filters><filter val=\"An\"/></filters></filterColumn></autoFilter>";
    /// <summary>
    /// TableStyleMedium2 with row stripes on. The check passes for "Table Style Medium2", written
    /// with spaces, and for the rowStripes option, but fails for totalRow, which is not set here.
    /// </summary>
    private const string Style = "<tableStyleInfo name=\"TableStyleMedium2\" showRowStripes=\"1\"/>";

    /// <summary>
    /// Total row: data 3, 1 and 2 plus a last row ":6" gives Qty 6 = 3 + 1 + 2 and passes, while
    /// ":5" fails as "5, cần 6". Sort: the default order 3, 1, 2 fails a descending sort at row 4,
    /// because 2 follows 1. Duplicates: "An" and "an" count as the same Name, so the start's three
    /// rows reduce to two. Conversion: the work sheet keeps the header style #1 but has no table.
    /// </summary>
    public static TheoryData<string, Book, Book?, GradeStatus, string> Tables => new()
    {
        { """{"type":"table_name","sheet":"S","name":"Table1"}""", Names(table: "A1:B4"), null, GradeStatus.Pass, "Bảng đã được đặt tên 'Table1'." },
        { """{"type":"table_name","sheet":"S","name":"Sales"}""", Names(table: "A1:B4"), null, GradeStatus.Fail, "Bảng đang có tên 'Table1', chưa phải 'Sales'." },
        { """{"type":"table_style_is","sheet":"S","table":"1","style":"Table Style Medium2"}""", Names(table: "A1:B4", inner: Style), null, GradeStatus.Pass, "Bảng dùng kiểu Table Style Medium2." },
        { """{"type":"table_style_is","sheet":"S","style":"TableStyleLight9"}""", Names(table: "A1:B4", inner: Style), null, GradeStatus.Fail, "Bảng đang dùng kiểu 'TableStyleMedium2', chưa phải TableStyleLight9." },
        { """{"type":"table_style_option","sheet":"S","option":"rowStripes"}""", Names(table: "A1:B4", inner: Style), null, GradeStatus.Pass, "Tùy chọn kiểu bảng đúng yêu cầu." },
        { """{"type":"table_style_option","sheet":"S","option":"totalRow"}""", Names(table: "A1:B4", inner: Style), null, GradeStatus.Fail, "Tùy chọn kiểu bảng của 'Table1' đang tắt, cần bật." },
        { """{"type":"table_total_row","sheet":"S","columns":[{"column":"Qty"}]}""", Names("An:3,Binh:1,Cuong:2,:6", "A1:B5", "totalsRowCount=\"1\"", columns: "Name,Qty|sum"), null, GradeStatus.Pass, "Bảng có dòng tổng đúng cho Qty." },
        { """{"type":"table_total_row","sheet":"S","columns":[{"column":"Qty"}]}""", Names("An:3,Binh:1,Cuong:2,:5", "A1:B5", "totalsRowCount=\"1\"", columns: "Name,Qty|sum"), null, GradeStatus.Fail, "Ô tổng của cột 'Qty' là 5, cần 6." },
        { """{"type":"table_sorted","sheet":"S","keys":[{"column":"Qty"}]}""", Names("Binh:1,Cuong:2,An:3", "A1:B4"), Names(table: "A1:B4"), GradeStatus.Pass, "Dữ liệu đã được sắp xếp theo Qty (tăng dần)." },
        { """{"type":"table_sorted","sheet":"S","keys":[{"column":"Qty","order":"descending"}]}""", Names(table: "A1:B4"), null, GradeStatus.Fail, "Dữ liệu chưa được sắp xếp đúng: dòng 4 ('2') đứng sau '1'." },
        { """{"type":"table_filter","sheet":"S","column":"Name","equals":["an"]}""", Names(table: "A1:B4", inner: Filter).HideRows(3, 4), null, GradeStatus.Pass, "Bảng chỉ hiện các dòng có 'Name' bằng \"an\"." },
        { """{"type":"table_filter","sheet":"S","column":"Name","equals":["An"]}""", Names(table: "A1:B4"), null, GradeStatus.Fail, "Cột 'Name' của bảng chưa được lọc." },
        { """{"type":"table_row_removed","sheet":"S","value":"Binh"}""", Names("An:3,Cuong:2", "A1:B3"), Names(table: "A1:B4"), GradeStatus.Pass, "Đã xóa dòng \"Binh\" khỏi bảng mà không đổi nội dung ngoài bảng." },
        { """{"type":"table_row_removed","sheet":"S","value":"Binh"}""", Names(table: "A1:B4"), null, GradeStatus.Fail, "Bảng vẫn còn dòng chứa \"Binh\"." },
        { """{"type":"table_no_duplicates","sheet":"S","column":"Name"}""", Names("An:3,Binh:1", "A1:B3"), Names("An:3,an:5,Binh:1", "A1:B4"), GradeStatus.Pass, "Đã loại bỏ các dòng trùng 'Name', còn 2 dòng." },
        { """{"type":"table_no_duplicates","sheet":"S","column":"Name"}""", Names("An:3,an:5,Binh:1", "A1:B4"), null, GradeStatus.Fail, "Cột 'Name' vẫn còn 1 giá trị trùng." },
        { """{"type":"table_converted_to_range","sheet":"S","range":"A1:B4"}""", Styled("A1#1=Name,B1#1=Qty,A2=An,B2=3,A3=Binh,B3=1,A4=Cuong,B4=2"), Names(table: "A1:B4"), GradeStatus.Pass, "Bảng đã chuyển thành vùng ô thường A1:B4." },
        { """{"type":"table_converted_to_range","sheet":"S","range":"A1:B4"}""", Names(table: "A1:B4"), null, GradeStatus.Fail, "Vùng A1:B4 vẫn là bảng 'Table1'." },
    };

    /// <summary>
    /// Data labels that show values only. No label position is written here, yet the case asking
    /// for position "outEnd" passes.
    /// </summary>
    private const string Labels = "<c:dLbls><c:showVal val=\"1\"/></c:dLbls>";
    /// <summary>
    /// A rich-text axis title that the cases place in the value axis. It satisfies a request with
    /// no axis given but fails when the category axis is named.
    /// </summary>
    private const string AxisTitle = "<c:title><c:tx><c:rich><a:p><a:r><a:t>Số lượng</a:t></a:r></a:p></c:rich></c:tx></c:title>";

    /// <summary>
    /// chart_on_chartsheet passes only when the chart sits on its own chart sheet "Chart1"; the
    /// same chart embedded in S fails. Quick layout 1 is tested with major gridlines on the value
    /// axis: the pass case adds a title, and the failure, which has none, reports that a title
    /// above the chart is needed.
    /// </summary>
    public static TheoryData<string, Book, Book?, GradeStatus, string> Charts => new()
    {
        { """{"type":"chart_exists","sheet":"S","kind":"column","values":"S!B2:B4","placement":"right"}""", Charted(Chart(), column: 1), null, GradeStatus.Pass, "Đã có biểu đồ column đúng dữ liệu trên 'S'." },
        { """{"type":"chart_exists","sheet":"S","kind":"pie"}""", Charted(Chart()), null, GradeStatus.Fail, "Biểu đồ trên 'S' là column, chưa phải pie." },
        { """{"type":"chart_data_range","sheet":"S","values":["B2:B4"],"categories":"S!A2:A4"}""", Charted(Chart()), null, GradeStatus.Pass, "Vùng dữ liệu của biểu đồ đúng yêu cầu." },
        { """{"type":"chart_data_range","sheet":"S","values":["S!C2:C4"]}""", Charted(Chart()), null, GradeStatus.Fail, "Vùng dữ liệu của biểu đồ là S!$B$2:$B$4 / S!$A$2:$A$4, cần S!C2:C4." },
        { """{"type":"chart_on_chartsheet","sheet":"Chart1","from":"S","values":"S!B2:B4"}""", Names().ChartSheet("Chart1", Chart()), null, GradeStatus.Pass, "Biểu đồ đã được chuyển sang trang biểu đồ 'Chart1'." },
        { """{"type":"chart_on_chartsheet","sheet":"Chart1","from":"S","values":"S!B2:B4"}""", Charted(Chart()), null, GradeStatus.Fail, "Chưa có trang biểu đồ (chart sheet) tên 'Chart1'." },
        { """{"type":"chart_alt_text","sheet":"S","text":"Doanh thu"}""", Charted(Chart(), descr: "Doanh thu"), null, GradeStatus.Pass, "Alt Text của biểu đồ đúng." },
        { """{"type":"chart_alt_text","sheet":"S","text":"Chi phí"}""", Charted(Chart(), descr: "Doanh thu"), null, GradeStatus.Fail, "Alt Text của biểu đồ là \"Doanh thu\", cần \"Chi phí\"." },
        { """{"type":"chart_axis_title","sheet":"S","text":"Số lượng"}""", Charted(Chart(valAxis: AxisTitle)), null, GradeStatus.Pass, "Tiêu đề trục là \"Số lượng\"." },
        { """{"type":"chart_axis_title","sheet":"S","axis":"category","text":"Số lượng"}""", Charted(Chart(valAxis: AxisTitle)), null, GradeStatus.Fail, "Trục chưa có tiêu đề." },
        { """{"type":"chart_data_table","sheet":"S"}""", Charted(Chart("<c:dTable><c:showKeys val=\"1\"/></c:dTable>")), null, GradeStatus.Pass, "Biểu đồ hiển thị bảng dữ liệu có khóa chú giải." },
        { """{"type":"chart_data_table","sheet":"S","showKeys":false}""", Charted(Chart()), null, GradeStatus.Fail, "Biểu đồ chưa hiển thị bảng dữ liệu (Data Table)." },
        { """{"type":"chart_legend_absent","sheet":"S"}""", Charted(Chart(after: "")), null, GradeStatus.Pass, "Biểu đồ không còn chú giải (legend)." },
        { """{"type":"chart_legend_absent","sheet":"S"}""", Charted(Chart()), null, GradeStatus.Fail, "Biểu đồ vẫn còn chú giải (legend)." },
        { """{"type":"chart_data_labels","sheet":"S","onlyValue":true,"position":"outEnd"}""", Charted(Chart(labels: Labels)), null, GradeStatus.Pass, "Biểu đồ hiện nhãn giá trị ở outEnd." },
        { """{"type":"chart_data_labels","sheet":"S"}""", Charted(Chart()), null, GradeStatus.Fail, "Nhãn dữ liệu chưa đúng: 'Qty' chưa hiện giá trị." },
        { """{"type":"chart_title","sheet":"S","text":"Doanh số"}""", Charted(Chart(title: Title("Doanh số"))), null, GradeStatus.Pass, "Biểu đồ có tiêu đề đúng yêu cầu." },
        { """{"type":"chart_title","sheet":"S","text":"Doanh số"}""", Charted(Chart(title: Title("Doanh số", overlay: true))), null, GradeStatus.Fail, "Tiêu đề cần đặt phía trên biểu đồ (Above Chart), không chồng lên vùng vẽ." },
        { """{"type":"chart_series_orientation","sheet":"S","series":["Qty"]}""", Charted(Chart()), null, GradeStatus.Pass, "Biểu đồ đã đổi hàng/cột đúng: các chuỗi dữ liệu đúng yêu cầu." },
        { """{"type":"chart_series_orientation","sheet":"S","series":["An","Binh"]}""", Charted(Chart()), null, GradeStatus.Fail, "Biểu đồ đang có 1 chuỗi (Qty), cần 2 chuỗi (An, Binh)." },
        { """{"type":"chart_color_palette","sheet":"S","palette":"Colorful-2"}""", Charted(Chart(), colors: 11), null, GradeStatus.Pass, "Biểu đồ dùng bảng màu Colorful-2." },
        { """{"type":"chart_color_palette","sheet":"S","palette":"colorful1"}""", Charted(Chart(), colors: 11), null, GradeStatus.Fail, "Bảng màu của biểu đồ chưa phải colorful1." },
        { """{"type":"chart_quick_layout","sheet":"S","layout":1}""", Charted(Chart(title: Title(null), valAxis: "<c:majorGridlines/>")), null, GradeStatus.Pass, "Biểu đồ có bố cục Layout 1." },
        { """{"type":"chart_quick_layout","sheet":"S","layout":1}""", Charted(Chart(valAxis: "<c:majorGridlines/>")), null, GradeStatus.Fail, "Bố cục biểu đồ chưa phải Layout 1: title: none (cần above)." },
    };

    /// <summary>
    /// Document-level checks that read the package's properties, not sheet content. The privacy
    /// failure lists two separate shortfalls: a leftover creator property, and removal of personal
    /// information on save not being turned on. The passing book therefore comes from
    /// FilterPrivacy, not just from an empty core-properties part.
    /// </summary>
    public static TheoryData<string, Book, Book?, GradeStatus, string> Common => new()
    {
        { """{"type":"doc_property_equals","prop":"title","value":"Báo cáo"}""", Names().With(OoxmlBuilder.CoreProperties("<dc:title>Báo cáo</dc:title>")), null, GradeStatus.Pass, "Thuộc tính 'title' đúng giá trị yêu cầu." },
        { """{"type":"doc_property_equals","prop":"title","value":"Báo cáo"}""", Names(), null, GradeStatus.Fail, "Tài liệu chưa có thuộc tính 'title'." },
        { """{"type":"doc_inspected_personal_info"}""", Names().FilterPrivacy(), null, GradeStatus.Pass, "Đã xóa thuộc tính tài liệu và thông tin cá nhân." },
        { """{"type":"doc_inspected_personal_info"}""", Names().With(OoxmlBuilder.CoreProperties("<dc:creator>An</dc:creator>")), null, GradeStatus.Fail, "Chưa xóa hết thông tin cá nhân: vẫn còn thuộc tính creator; chưa bật xóa thông tin cá nhân khi lưu." },
    };

    /// <summary>
    /// Each row pairs an invalid check with the problems it must report; several problems in one
    /// check are joined by "; ". For example, [[1,2]] gives one row for A1:B2, which needs 2 rows
    /// of 2 values. Preset and palette names are looked up in the named calibration tables.
    /// </summary>
    [Theory]
    [InlineData("""{"type":"range_values_equal","sheet":"S","range":"A1:B2","values":[[1,2]]}""", "values must be 2 rows of 2 values for range A1:B2")]
    [InlineData("""{"type":"range_values_equal","sheet":"S","range":"A1","values":[[[1]]],"tolerance":-1}""", "values must be numbers, text, true/false or null; tolerance cannot be negative")]
    [InlineData("""{"type":"cf_cell_is_preset","sheet":"S","range":"A1","operator":"between","values":["1"],"preset":"red-bold"}""", "operator Between takes 2 value(s); preset 'red-bold' is not in calibration table excel/cf-presets")]
    [InlineData("""{"type":"chart_color_palette","sheet":"S","palette":"Rainbow-1"}""", "palette 'Rainbow-1' is not in calibration table excel/chart-colors")]
    [InlineData("""{"type":"chart_data_range","sheet":"S","values":["S!B2:B4","Sheet!"],"categories":"A1:B"}""", "'Sheet!' is not a range; 'A1:B' is not a range")]
    public void Parameters_the_checks_reject(string check, string problems)
    {
        // Any valid workbook serves here, since the expected message depends only on the check's
        // parameters.
        CheckResult result = Grade(temp, check, Names());
        // Invalid parameters give Error, not Fail. The message is a fixed prefix followed by the
        // problem list.
        Assert.Equal((GradeStatus.Error, "Tham số của check không hợp lệ, cần sửa đề: " + problems), (result.Status, result.Message));
    }

    /// <summary>
    /// Each family theory feeds its TheoryData rows one by one to Run, so every row shows up as its
    /// own test case.
    /// </summary>
    [Theory, MemberData(nameof(CellsAndFormulas))]
    public void Cells_and_formulas(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);

    /// <summary>
    /// Rows from Formatting: styles, widths, conditional formats and themes.
    /// </summary>
    [Theory, MemberData(nameof(Formatting))]
    public void Formatting_and_conditional_formats(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);

    /// <summary>
    /// Rows from SheetLayout, some of which grade the work book against a separate start book.
    /// </summary>
    [Theory, MemberData(nameof(SheetLayout))]
    public void Sheet_view_links_and_sparklines(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);

    /// <summary>
    /// Rows from Tables; the start book is the original table wherever a row was sorted, removed or
    /// deduplicated.
    /// </summary>
    [Theory, MemberData(nameof(Tables))]
    public void Tables_and_their_rows(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);

    /// <summary>
    /// Rows from Charts, including a chart sheet and chart parts such as axes, labels and legend.
    /// </summary>
    [Theory, MemberData(nameof(Charts))]
    public void Charts_and_their_parts(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);

    /// <summary>
    /// Rows from Common, which set or strip document properties and not sheet content.
    /// </summary>
    [Theory, MemberData(nameof(Common))]
    public void Common_checks_on_a_workbook(string check, Book work, Book? start, GradeStatus status, string message) => Run(check, work, start, status, message);
}
