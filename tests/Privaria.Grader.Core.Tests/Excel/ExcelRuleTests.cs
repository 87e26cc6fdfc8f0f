/*
 * Tests the parsing and evaluation rules that the Excel checks depend on, using workbooks built
 * with Book, saved into a per-test temporary folder and reopened through OpcPackageReader. Parsing
 * tests call CellRef, RangeRef, QualifiedRef, ExcelFormula and ExcelStyles directly. Evaluation
 * tests run FormulaEvaluator over ExcelLocate.FormulaSource of a reopened workbook. End-to-end
 * tests pass a JSON check definition to ExcelCheckTests.Grade and assert the resulting status and
 * message. xUnit builds a fresh instance for each test, so each test gets its own folder, which
 * Dispose then disposes.
 */
using System.Xml.Linq;
using Privaria.Grader.Core.Checks.Excel;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;
using Privaria.Grader.Core.Tests.Core;
using static Privaria.Grader.Core.Tests.Excel.Book;

namespace Privaria.Grader.Core.Tests.Excel;

/// <summary>The rules the Excel checks rest on: references, formulas, number formats, styles, colours, tables and conditional formats.</summary>
public sealed class ExcelRuleTests : IDisposable
{
    /// <summary>
    /// One folder per test instance; every workbook a test saves goes here, so files from different
    /// tests never share a directory.
    /// </summary>
    private readonly TempFolder temp = new();

    public void Dispose() => temp.Dispose();

    /// <summary>
    /// The random GUID file name lets one test save several books without overwriting. Reading the
    /// saved package back means tests see what the file holds, not the builder's in-memory XML.
    /// </summary>
    private ExcelWorkbook Open(Book book) =>
        new(OpcPackageReader.Open(book.Save(temp.File($"{Guid.NewGuid():N}.xlsx"))));

    // ---- references ----

    [Theory]
    [InlineData("B12", true, 12, 2)]
    [InlineData("$XFD$1048576", true, 1048576, 16384)]
    [InlineData("xfe1", false, 0, 0)]
    [InlineData("B0", false, 0, 0)]
    [InlineData("B12x", false, 0, 0)]
    [InlineData("12", false, 0, 0)]
    public void CellRef_parses_A1_cells(string text, bool ok, int row, int column)
    {
        // $XFD$1048576 is the largest cell and parses. xfe1 (one column past XFD), row 0, trailing
        // text and a bare row number all fail. A failed parse must still leave CellRef(0, 0) in
        // the out value, which the second assertion checks.
        Assert.Equal(ok, CellRef.TryParse(text, out CellRef cell));
        Assert.Equal(new CellRef(row, column), cell);
    }

    [Theory]
    [InlineData("J90:A1", "A1:J90", 900)]
    [InlineData("$A$1:$J$90", "A1:J90", 900)]
    [InlineData("B5", "B5", 1)]
    [InlineData("C:D", "C1:D1048576", 2097152)]
    [InlineData("$2:$3", "A2:XFD3", 32768)]
    public void RangeRef_normalises_corners_columns_and_rows(string text, string normal, int count)
    {
        // Corners are reordered top-left first and $ signs are dropped. Whole columns and rows
        // widen to the sheet limits: C:D becomes C1:D1048576, 2 × 1048576 = 2097152 cells, and
        // $2:$3 becomes A2:XFD3, 16384 × 2 = 32768 cells.
        RangeRef range = RangeRef.Parse(text);
        Assert.Equal((normal, count), (range.ToString(), range.Count));
    }

    /// <summary>
    /// A corner with a column but no row, a third corner, and empty text are each refused by
    /// TryParse.
    /// </summary>
    [Theory]
    [InlineData("A1:B", false)]
    [InlineData("A1:B2:C3", false)]
    [InlineData("", false)]
    public void RangeRef_refuses_what_is_not_a_range(string text, bool ok) => Assert.Equal(ok, RangeRef.TryParse(text, out _));

    [Fact]
    public void RangeRef_can_refuse_whole_columns_and_lists_split_on_spaces()
    {
        // allowColumns: false rejects a whole-column reference that the default accepts, as C:D
        // above shows.
        Assert.False(RangeRef.TryParse("A:D", out _, allowColumns: false));
        // ParseList splits on spaces only and drops pieces that fail to parse. "1x" is skipped,
        // and "A1,B2" is one piece that fails as a whole because a comma is not a separator.
        Assert.Equal(["A1:B3", "C7"], RangeRef.ParseList("A1:B3 C7 1x A1,B2").Select(r => r.ToString()));
    }

    [Theory]
    [InlineData("=Sheet2!A1", "Sheet2", "A1")]
    [InlineData("'New results'!B3:C4", "New results", "B3:C4")]
    [InlineData("'[Data 2024.xlsx]Sheet1'!$C$3", "Sheet1", "C3")]
    [InlineData("'It''s'!A1", "It's", "A1")]
    [InlineData("D4", null, "D4")]
    public void QualifiedRef_reads_sheet_prefixes(string text, string? sheet, string range)
    {
        // The prefix may follow a leading '=', be quoted, name an external workbook in brackets
        // (only the sheet part is kept) or escape a quote by doubling it. Without a prefix, Sheet
        // is null.
        Assert.True(QualifiedRef.TryParse(text, out QualifiedRef? reference));
        Assert.Equal((sheet, range), (reference!.Sheet, reference.Range.ToString()));
    }

    [Fact]
    public void QualifiedRef_unqualified_matches_any_sheet_and_qualified_compare_names_loosely()
    {
        QualifiedRef.TryParse("Data!A1:B2", out var data);
        QualifiedRef.TryParse("A1:B2", out var bare);
        QualifiedRef.TryParse(" data !A1:B2", out var spaced);
        QualifiedRef.TryParse("Other!A1:B2", out var other);
        // An unqualified reference matches a qualified one on the same range. Sheet names ignore
        // surrounding spaces and letter case, as " data " against "Data" shows.
        Assert.True(data!.SameAs(bare!));
        Assert.True(data.SameAs(spaced!));
        Assert.False(data.SameAs(other!));
        // ColumnName turns a 1-based column number into letters: 26 is Z, 27 rolls over to AA, and
        // 16384 is XFD.
        Assert.Equal(["A", "Z", "AA", "XFD"], new[] { 1, 26, 27, 16384 }.Select(CellRef.ColumnName));
    }

    // ---- formula tokens ----

    [Theory]
    [InlineData("=SUM(A1:B2)*2", "Function OpenParen Reference CloseParen Operator Number")]
    [InlineData("\"a\"\"b\"&TRUE<>#N/A", "Text Operator Bool Operator ErrorLiteral")]
    [InlineData("'My sheet'!$A$1+Rate", "Reference Operator Name")]
    [InlineData("Sales[Amount] + 1:3", "StructuredReference Whitespace Operator Whitespace Reference")]
    [InlineData("#BAD", "Unknown Name")]
    [InlineData("A1&'", "Reference Operator Name")]
    [InlineData("_xlfn.XLOOKUP(1;{1,2};C:C)", "Function OpenParen Number Comma Text Comma Reference CloseParen")]
    public void Formulas_tokenise(string formula, string kinds) =>
        Assert.Equal(kinds, string.Join(" ", ExcelFormula.Parse(formula).Tokens.Select(t => t.Kind)));

    [Fact]
    public void Formula_tokens_carry_functions_names_and_reference_parts()
    {
        // Functions drops the _xlfn. prefix and upper-cases names, so sum becomes SUM. Names keeps
        // each defined name once, with its first spelling (rate and Rate collapse to rate). The
        // absolute flags follow each $: $B2 is column-absolute only, and C$9 is row-absolute only.
        ExcelFormula formula = ExcelFormula.Parse("=_xlfn.STDEV.S('Q 1'!$B2:C$9)+rate*Rate+sum(A1)");
        Assert.Equal(["STDEV.S", "SUM"], formula.Functions);
        Assert.Equal(["rate"], formula.Names);
        FormulaToken reference = formula.References.First();
        Assert.Equal(("Q 1", "B2:C9", false, true, true, false),
            (reference.Sheet, reference.Range.ToString(), reference.First.RowAbsolute, reference.First.ColumnAbsolute,
                reference.Second!.Value.RowAbsolute, reference.Second.Value.ColumnAbsolute));
    }

    /// <summary>
    /// Shift moves only the relative parts of a reference, like a fill. With 2 rows and 1 column,
    /// A1 becomes B3 and $D1 becomes $D3. A reference pushed above row 1 becomes #REF!. A
    /// whole-column reference moves only sideways: C:C shifted by one column is D:D, and the five
    /// rows are ignored.
    /// </summary>
    [Theory]
    [InlineData("=A1+$B$1+C$1+$D1", 2, 1, "=B3+$B$1+D$1+$D3")]
    [InlineData("=SUM(Sheet2!A2:A3)", -1, 0, "=SUM(Sheet2!A1:A2)")]
    [InlineData("=A1*2", -1, 0, "=#REF!*2")]
    [InlineData("=SUM(C:C)", 5, 1, "=SUM(D:D)")]
    public void Formulas_shift_like_a_fill(string formula, int rows, int columns, string shifted) =>
        Assert.Equal(shifted, ExcelFormula.Parse(formula).Shift(rows, columns).ToString());

    // ---- formula evaluation ----

    private ExcelWorkbook Values() => Open(new Book()
        .Sheet("S", Data("A1=2", "A2=3", "A3=x", "A4=5", "B1=Bình", "B2=an", "C1=0"))
        .Sheet("Data 2", Data("A1=10"))
        .Names("<definedName name=\"Rate\">S!$A$2</definedName><definedName name=\"Bad\">#REF!</definedName>"));

    /// <summary>
    /// Worked cases over Values(). 2^3^2 is (2^3)^2 = 64, and -2^2 is 4 because negation binds
    /// before ^. Rate names S!A2 = 3, so A1*Rate+'Data 2'!A1 = 2*3+10 = 16. COUNT sees the numbers
    /// A1, A2, A4 and C1, while COUNTA adds the texts A3, B1 and B2, giving 4/7. AVERAGE skips
    /// text: (2+3+5)/3. Text ranks above numbers, so A3&gt;A4 is TRUE, and the blank A5 reads as 0.
    /// </summary>
    [Theory]
    [InlineData("1+2*3", "7")]
    [InlineData("2^3^2", "64")]
    [InlineData("-2^2", "4")]
    [InlineData("50%*A1", "1")]
    [InlineData("\"n=\"&A1&TRUE", "n=2TRUE")]
    [InlineData("A1*Rate+'Data 2'!A1", "16")]
    [InlineData("SUM(A1:A4,1)", "11")]
    [InlineData("AVERAGE(A1:A4)", "3.33333333333333")]
    [InlineData("COUNT(A1:C4)&\"/\"&COUNTA(A1:C4)", "4/7")]
    [InlineData("MIN(A1:A4)+MAX(A1:A4)", "7")]
    [InlineData("B2<B1", "TRUE")]
    [InlineData("A3>A4", "TRUE")]
    [InlineData("A5=0", "TRUE")]
    [InlineData("A5", "0")]
    [InlineData("1/C1", "#DIV/0!")]
    [InlineData("A1+A3", "#VALUE!")]
    [InlineData("SUM(A1,#N/A)", "#N/A")]
    [InlineData("Tax*2", "#NAME?")]
    [InlineData("(-1)^0.5", "#NUM!")]
    public void Formulas_evaluate_over_the_saved_values(string formula, string display)
    {
        ExcelWorkbook workbook = Values();
        // The third argument names the sheet that unqualified references such as A1 resolve
        // against.
        CellValue value = FormulaEvaluator.Evaluate(ExcelFormula.Parse(formula), ExcelLocate.FormulaSource(workbook), "S");
        Assert.Equal(display, value.Display);
    }

    [Theory]
    [InlineData("VLOOKUP(1,A1:B2,2,FALSE)", "hàm VLOOKUP trong công thức =VLOOKUP(1,A1:B2,2,FALSE) chưa được hỗ trợ")]
    [InlineData("Sales[Amount]", "'Sales[Amount]' trong công thức =Sales[Amount] chưa được hỗ trợ")]
    [InlineData("A1:A2+1", "vùng A1:A2 dùng như một giá trị trong công thức =A1:A2+1 chưa được hỗ trợ")]
    [InlineData("SUM(A1", "công thức thiếu dấu ngoặc trong công thức =SUM(A1 chưa được hỗ trợ")]
    [InlineData("{1,2}", "'{1,2}' trong công thức ={1,2} chưa được hỗ trợ")]
    public void What_the_evaluator_does_not_model_throws(string formula, string message)
    {
        // Unsupported functions, structured references, ranges used as single values, unbalanced
        // parentheses and array constants raise FormulaNotSupportedException instead of producing
        // a value. Each message quotes the formula with a leading '='.
        ExcelWorkbook workbook = Values();
        var error = Assert.Throws<FormulaNotSupportedException>(() =>
            FormulaEvaluator.Evaluate(ExcelFormula.Parse(formula), ExcelLocate.FormulaSource(workbook), "S"));
        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void An_unsupported_compute_formula_is_a_check_error()
    {
        // A compute expression that cannot be evaluated makes the check an Error carrying the
        // evaluator's message, not a Fail.
        CheckResult result = ExcelCheckTests.Grade(temp,
            """{"type":"cell_value_equals","sheet":"S","range":"A1","compute":"VLOOKUP(1,B1:C2,2)"}""", Of(Data("A1=1")));
        Assert.Equal((GradeStatus.Error, "Không tính được giá trị kỳ vọng: hàm VLOOKUP trong công thức =VLOOKUP(1,B1:C2,2) chưa được hỗ trợ."),
            (result.Status, result.Message));
    }

    [Fact]
    public void A_formula_saved_with_an_empty_value_is_read_as_not_yet_calculated()
    {
        // An <f> whose <v> is empty has no cached result, so the check reports an error rather
        // than comparing 400 with a blank.
        CheckResult result = ExcelCheckTests.Grade(temp, """{"type":"cell_value_equals","sheet":"S","range":"B5","expected":400}""",
            Of("<sheetData><row r=\"5\"><c r=\"B5\"><f>SUM(B2:B4)</f><v></v></c></row></sheetData>"));
        Assert.Equal(GradeStatus.Error, result.Status);
        Assert.Contains("tệp chưa lưu giá trị đã tính", result.Message);
    }

    [Fact]
    public void Values_sort_numbers_then_text_then_booleans_then_errors_then_blanks()
    {
        CellValue[] sorted = [CellValue.Blank, CellValue.Error("#N/A"), CellValue.Of(true), CellValue.Of("b"), CellValue.Of("A"), CellValue.Of(10), CellValue.Of(-1)];
        // CompareValues orders by kind first: numbers, then text, then booleans, then errors, then
        // blanks. Text compares without case, so "A" precedes "b" and "abc" equals "ABC".
        Assert.Equal("-1|10|A|b|TRUE|#N/A|", string.Join("|", sorted.Order(Comparer<CellValue>.Create(FormulaEvaluator.CompareValues))));
        Assert.Equal(0, FormulaEvaluator.CompareValues(CellValue.Of("abc"), CellValue.Of("ABC")));
    }

    // ---- number formats and styles ----

    [Theory]
    [InlineData("0.00", 2)]
    [InlineData("#,##0.000_);[Red](#,##0.000)", 3)]
    [InlineData("0.0%", 1)]
    [InlineData("0.00E+00", 2)]
    [InlineData("\"v.\"0", 0)]
    [InlineData("0\\.0", 0)]
    [InlineData("[$-409]#,##0.0", 1)]
    [InlineData("General", -1)]
    [InlineData("@", -1)]
    [InlineData("dd/mm/yyyy", -1)]
    public void Number_formats_count_their_decimals(string code, int decimals) =>
        Assert.Equal(decimals, ExcelStyles.DecimalPlaces(code));

    [Fact]
    public void Styles_resolve_formats_named_styles_and_number_codes()
    {
        var styles = new ExcelStyles(XElement.Parse(
            $"<styleSheet xmlns=\"{OoxmlBuilder.S}\"><numFmts><numFmt numFmtId=\"164\" formatCode=\"0.0\"/><numFmt numFmtId=\"4\" formatCode=\"#,##0.0000\"/></numFmts>" +
            "<cellXfs><xf numFmtId=\"164\" fontId=\"1\" fillId=\"2\" borderId=\"3\" xfId=\"1\"><alignment wrapText=\"1\"/></xf><xf/></cellXfs>" +
            "<cellStyles><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/><cellStyle name=\"Mine\" xfId=\"1\"/></cellStyles></styleSheet>"));
        // CellFormat(i) reads the i-th xf of cellXfs. An index past the list (7 here) and a null
        // stylesheet both give the all-zero default rather than throwing.
        CellFormat format = styles.CellFormat(0);
        Assert.Equal((164, 1, 2, 3, (int?)1, true), (format.NumFmtId, format.FontId, format.FillId, format.BorderId, format.XfId, format.Alignment is not null));
        // NamedStyleOf follows the xf's xfId to the cellStyle with that xfId. The bare second xf
        // has no xfId, so it has no named style.
        Assert.Equal(new NamedCellStyle("Mine", 1, null), styles.NamedStyleOf(format));
        Assert.Null(styles.NamedStyleOf(styles.CellFormat(1)));
        Assert.Equal(new CellFormat(0, 0, 0, 0, null, null), styles.CellFormat(7));
        // A numFmt in the stylesheet wins even over a built-in id (4 is redefined here). Other
        // built-in ids give their standard codes (2 is 0.00, 49 is @), and an unknown id falls
        // back to General.
        Assert.Equal(["0.0", "#,##0.0000", "0.00", "@", "General"], new[] { 164, 4, 2, 49, 200 }.Select(styles.NumberFormatCode));
        Assert.Equal(new CellFormat(0, 0, 0, 0, null, null), new ExcelStyles(null).CellFormat(0));
    }

    /// <summary>
    /// Lookup ignores case and extra spaces, so "heading  1" finds 16. A name that is not built in
    /// gives null.
    /// </summary>
    [Theory]
    [InlineData("Normal", 0)]
    [InlineData("heading  1", 16)]
    [InlineData("Good", 26)]
    [InlineData("40% - Accent3", 39)]
    [InlineData("Accent6", 49)]
    [InlineData("Explanatory Text", 53)]
    [InlineData("My style", null)]
    public void Built_in_style_names_map_to_their_ids(string name, int? id) => Assert.Equal(id, ExcelStyles.BuiltinStyleId(name));

    [Fact]
    public void Theme_colours_and_tints_resolve_to_the_same_format_as_rgb()
    {
        // Theme index 4 is accent1; a theme colour equal to the rgb one copies the format.
        string styles = "<fonts><font><color rgb=\"FF4472C4\"/></font><font><color theme=\"4\"/></font><font><color theme=\"4\" tint=\"0.4\"/></font></fonts>" +
                        "<cellXfs><xf/><xf fontId=\"1\"/><xf fontId=\"2\"/></cellXfs>";
        // B1 uses xf 1, the untinted theme colour, and passes. C1 uses xf 2, where the 0.4 tint
        // changes the resolved colour, and fails.
        Book book = Of(Data("A1=x", "B1#1=y", "C1#2=z")).Styles(styles).Theme("Office");
        const string check = """{"type":"format_matches_cell","sheet":"S","range":"{0}","sourceRange":"A1","aspects":["font"]}""";
        Assert.Equal(GradeStatus.Pass, ExcelCheckTests.Grade(temp, check.Replace("{0}", "B1"), book).Status);
        Assert.Equal(GradeStatus.Fail, ExcelCheckTests.Grade(temp, check.Replace("{0}", "C1"), book).Status);
    }

    // ---- conditional formats ----

    [Theory]
    [InlineData("<fill><patternFill><bgColor rgb=\"FFFFC7CE\"/></patternFill></fill><font><color rgb=\"FF9C0006\"/></font>", true)]
    [InlineData("<fill><patternFill><fgColor rgb=\"FFFFC5CB\"/></patternFill></fill><font><color rgb=\"FF9C0006\"/></font>", true)]
    [InlineData("<fill><patternFill><bgColor theme=\"4\"/></patternFill></fill><font><color rgb=\"FF9C0006\"/></font>", false)]
    [InlineData("<font><color rgb=\"FF9C0006\"/></font>", false)]
    [InlineData("<fill><patternFill><bgColor rgb=\"FFFFC7CE\"/></patternFill></fill><font><color rgb=\"FF9C0006\"/></font><border><left><color rgb=\"FF000000\"/></left></border>", false)]
    public void A_preset_matches_a_dxf_colour_by_colour(string dxf, bool matches)
    {
        // FFC5CB passes against the preset's FFC7CE, so the fill comparison tolerates near
        // colours, and fgColor counts like bgColor. A theme colour resolving elsewhere fails, and
        // so does a dxf with no fill or one that adds a border. A null dxf does not match.
        var preset = new CfPreset { Fill = "FFC7CE", Font = ["9C0006", "C00000"] };
        var theme = ThemeColors.Parse(XDocument.Parse($"<a:theme xmlns:a=\"{OoxmlBuilder.A}\"><a:themeElements><a:clrScheme name=\"x\"><a:accent1><a:srgbClr val=\"4472C4\"/></a:accent1></a:clrScheme></a:themeElements></a:theme>"));
        Assert.Equal(matches, preset.Matches(XElement.Parse($"<dxf xmlns=\"{OoxmlBuilder.S}\">{dxf}</dxf>"), theme));
        Assert.False(preset.Matches(null, theme));
    }

    [Fact]
    public void Conditional_rules_are_read_from_the_sheet_and_its_x14_extension()
    {
        // Rules come from the plain conditionalFormatting elements and from the x14 ones inside
        // extLst. An sqref holding spaces yields separate ranges, and IsX14 tells the two sources
        // apart.
        ExcelWorkbook workbook = Open(Of(Data("B1=1") +
            "<conditionalFormatting sqref=\"B1:B3 D1\"><cfRule type=\"cellIs\" priority=\"1\"/></conditionalFormatting>" +
            "<extLst><ext uri=\"{78C0D931-6437-407d-A8EE-F0AAD7539E65}\"><x14:conditionalFormattings><x14:conditionalFormatting>" +
            "<x14:cfRule type=\"dataBar\"/><xm:sqref>C1:C2</xm:sqref></x14:conditionalFormatting></x14:conditionalFormattings></ext></extLst>"));
        // The lower-case "s" finds sheet S, so FindWorksheet matches names without case.
        var rules = workbook.FindWorksheet("s")!.ConditionalRules;
        Assert.Equal(["cellIs B1:B3 D1 False", "dataBar C1:C2 True"],
            rules.Select(r => $"{r.Type} {string.Join(" ", r.Ranges)} {r.IsX14}"));
    }

    [Fact]
    public void A_rule_counts_for_a_range_only_when_it_covers_every_cell()
    {
        // The rule's ranges B1:B2 and B3 together cover B1:B3, so the first check passes. Widening
        // to B1:B4 leaves B4 uncovered, and the message names the whole requested range.
        const string rule = "<conditionalFormatting sqref=\"B1:B2 B3\"><cfRule type=\"iconSet\" priority=\"1\"><iconSet iconSet=\"3Flags\"/></cfRule></conditionalFormatting>";
        Assert.Equal(GradeStatus.Pass, ExcelCheckTests.Grade(temp, """{"type":"cf_iconset","sheet":"S","range":"B1:B3","iconSet":"3Flags"}""", Of(Data("B1=1") + rule)).Status);
        CheckResult wider = ExcelCheckTests.Grade(temp, """{"type":"cf_iconset","sheet":"S","range":"B1:B4","iconSet":"3Flags"}""", Of(Data("B1=1") + rule));
        Assert.Equal("Vùng B1:B4 chưa có định dạng có điều kiện dạng biểu tượng (Icon Sets).", wider.Message);
    }

    // ---- tables, charts and sparklines ----

    [Fact]
    public void A_table_knows_its_data_rows_and_columns()
    {
        var table = new ExcelTable("/xl/tables/table1.xml", XElement.Parse(
            $"<table xmlns=\"{OoxmlBuilder.S}\" name=\"T\" displayName=\"Sales\" ref=\"B2:D9\" headerRowCount=\"2\" totalsRowCount=\"1\">" +
            "<tableColumns><tableColumn name=\"Item\"/><tableColumn name=\" Qty \" totalsRowFunction=\"sum\"/><tableColumn name=\"Note\"/></tableColumns></table>"));
        // Two header rows and one totals row shrink B2:D9 to the data rows B4:D8. ColumnIndex
        // trims and ignores case, so "qty" finds " Qty " at 1. SheetColumn(1) is 3 (column C)
        // because the table starts at column B.
        Assert.Equal(("Sales", "B4:D8", 1, 3), (table.DisplayName, table.DataRange.ToString(), table.ColumnIndex("qty"), table.SheetColumn(1)));
        Assert.Equal([null, "sum", null], table.Columns.Select(c => c.TotalsRowFunction));
        // A name with no matching column gives -1.
        Assert.Equal(-1, table.ColumnIndex("Price"));
        // Without headerRowCount or totalsRowCount, one header row and no totals row are assumed,
        // so B2:D9 gives B3:D9.
        Assert.Equal(("B3:D9", 0), (new ExcelTable("t", XElement.Parse($"<table xmlns=\"{OoxmlBuilder.S}\" ref=\"B2:D9\"/>")).DataRange.ToString(), 0));
    }

    [Fact]
    public void A_defined_name_can_point_into_a_table_column()
    {
        ExcelWorkbook workbook = Open(Of(Data("A1=Name", "B1=Qty", "B2=4", "B3=6")).Table("A1:B3", "Name,Qty")
            .Names("<definedName name=\"Qtys\">Table1[[Qty]]</definedName>"));
        // Qtys resolves through Table1[[Qty]] to the column's data cells B2:B3, leaving out the
        // header B1, so SUM gives 4 + 6 = 10.
        Assert.Equal("10", FormulaEvaluator.Evaluate(ExcelFormula.Parse("SUM(Qtys)"), ExcelLocate.FormulaSource(workbook), "S").Display);
    }

    /// <summary>
    /// The kind comes from the group element. 3D and of-pie variants fold into the plain kind, and
    /// a barDir of col makes a bar group a column chart.
    /// </summary>
    [Theory]
    [InlineData("<c:barChart><c:barDir val=\"bar\"/></c:barChart>", "bar")]
    [InlineData("<c:bar3DChart><c:barDir val=\"col\"/></c:bar3DChart>", "column")]
    [InlineData("<c:ofPieChart/>", "pie")]
    [InlineData("<c:line3DChart/>", "line")]
    public void Chart_groups_name_their_kind(string group, string kind) =>
        Assert.Equal(kind, ExcelChart.KindOf(XElement.Parse($"<x xmlns:c=\"{C}\">{group}</x>").Elements().Single()));

    [Fact]
    public void A_sparkline_range_reads_one_source_row_per_cell()
    {
        string sparklines = "<extLst><ext uri=\"{05C60535-1F16-4fd2-B633-F4F36F0B64E0}\"><x14:sparklineGroups><x14:sparklineGroup><x14:sparklines>" +
            "<x14:sparkline><xm:f>S!B1:D1</xm:f><xm:sqref>E1</xm:sqref></x14:sparkline><x14:sparkline><xm:f>S!B2:D2</xm:f><xm:sqref>E2</xm:sqref></x14:sparkline>" +
            "</x14:sparklines></x14:sparklineGroup></x14:sparklineGroups></ext></extLst>";
        Book book = Of(Data("B1=1") + sparklines);
        // Each target cell is paired with its own source row: E1 with B1:D1 and E2 with B2:D2.
        // When E2 points at row 1 instead, the check fails and names E2.
        Assert.Equal(GradeStatus.Pass, ExcelCheckTests.Grade(temp, """{"type":"sparkline_group","sheet":"S","range":"E1:E2","source":"S!B1:D2","kind":"line"}""", book).Status);
        Assert.Equal("Ô E2 chưa có sparkline Line lấy dữ liệu đúng.",
            ExcelCheckTests.Grade(temp, """{"type":"sparkline_group","sheet":"S","range":"E1:E2","source":"S!B1:D2","kind":"line"}""",
                Of(Data("B1=1") + sparklines.Replace("S!B2:D2", "S!B1:D1"))).Message);
    }
}
