using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Đường dẫn trong ô - Excel.
///
/// Một cell phải có siêu liên kết, trỏ đúng tới target/anchor. Thường đi cùng
/// <c>keepText</c>: tạo liên kết phải giữ nguyên chữ có sẵn, chứ không thay nội
/// dung ô.
/// <para>
/// Kiểm liên kết <b>ngay tại ô</b>, không đi qua một sheet khác: đây là kiểm tra
/// đúng cái thí sinh sửa, và không liên quan việc sheet đích có tồn tại hay không.
/// Một liên kết trỏ sai sheet là lỗi của chính ô này.
/// </para>
/// </summary>
[Check(ExamApp.Excel, "hyperlink")]
public sealed class HyperlinkCheck : ExcelCheck<HyperlinkParameters>
{
    /// <summary>
    /// Grades the hyperlink in the given cell: a link must exist, point to the requested Url or
    /// Location, match the tooltip if one is required, and, with KeepText, leave the cell text as
    /// it was handed out.
    /// </summary>
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, HyperlinkParameters parameters)
    {
        var worksheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var cell = CellRef.Parse(parameters.Cell);
        // A link covering a range counts for any cell inside it; when several links cover the
        // cell, the first one listed is used.
        var link = worksheet.Hyperlinks.FirstOrDefault(h => h.Range.Contains(cell));

        if (link is null)
        {
            return CheckResult.Fail(
                $"Ô {parameters.Cell} chưa có siêu liên kết.",
                parameters.Url ?? parameters.Location);
        }

        // Hai dạng liên kết, kiểm đúng dạng yêu cầu:
        //  - Url      -> External="1", địa chỉ ngoài.
        //  - Location -> trỏ tới một chỗ trong chính workbook (sheet!ô).
        var actual = parameters.Url is not null ? link.Target : link.Location;
        var expected = parameters.Url ?? parameters.Location;
        // Locations are compared after stripping a leading '#' and '$' signs, ignoring case, so
        // "#Sheet2!$A$1" matches "sheet2!A1".
        var matches = parameters.Url is not null
            ? TextMatcher.UrlMatches(parameters.Url, link.Target)
            : TextMatcher.Matches(parameters.Location.TrimStart('#'), link.Location?.TrimStart('#'),
                TextMatchOptions.Default with { StripDollar = true, IgnoreCase = true });

        if (!matches)
        {
            return CheckResult.Fail(
                $"Siêu liên kết ở {parameters.Cell} trỏ tới '{actual}', chưa đúng.",
                expected, actual);
        }

        // ScreenTip là chú thích hiện khi rê chuột.
        if (parameters.Tooltip is { } wantedTip && !TextMatcher.Matches(wantedTip, link.Tooltip))
        {
            return CheckResult.Fail(
                $"ScreenTip của siêu liên kết là '{link.Tooltip}', cần '{wantedTip}'.",
                wantedTip, link.Tooltip);
        }

        // Without a starting workbook, or when the sheet is missing from it, the text check is
        // skipped and the link passes.
        if (parameters.KeepText && context.StartPath is not null)
        {
            // Đối chiếu với đề bài: nội dung ô phải giống hệt lúc phát.
            var original = ExcelWorkbook.StartOf(context).FindWorksheet(parameters.Sheet);

            if (original is not null)
            {
                // Display text is compared, not the raw value, so the check follows what the
                // candidate sees in the cell.
                var before = original.Value(cell).Display;
                var after = worksheet.Value(cell).Display;
                if (!TextMatcher.Matches(before, after))
                {
                    return CheckResult.Fail(
                        $"Nội dung ô {parameters.Cell} đã bị đổi; cần giữ nguyên chữ có sẵn.", before, after);
                }
            }
        }

        return CheckResult.Pass($"Ô {parameters.Cell} có siêu liên kết đúng.", expected, actual);
    }
}
