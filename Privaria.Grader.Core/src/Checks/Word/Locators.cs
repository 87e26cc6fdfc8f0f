using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Word
{
    /// <summary>Chọn đoạn văn. Nhiều trường lọc VÀ với nhau; Index là thứ tự trong phần liệt kê.</summary>
    public sealed record ParagraphLocator
    {
        /// <summary>Trong phần này (bằng tiêu đề). Thiếu: cả tài liệu.</summary>
        public string? Section { get; init; }

        /// <summary>Kết thúc phần ở đâu: heading—sau đó tính cả bảng trong đó (mặc định); paragraph—bảng sau đó không tính; end—tới cuối tài liệu</summary>
        public string? Until { get; init; }

        /// <summary>Tiêu đề khớp đúng (đã gọt khoảng trắng, không phân biệt hoa thường)</summary>
        public string? Heading { get; init; }

        /// <summary>Đoạn có đúng chữ này</summary>
        public string? Text { get; init; }

        public string? StartsWith { get; init; }

        public string? Contains { get; init; }

        /// <summary>Thứ tự sau khi lọc — 1-based, âm đếm từ cuối</summary>
        public int? Index { get; init; }

        /// <summary>Lấy bao nhiêu đoạn liên tiếp từ Index</summary>
        public int? Count { get; init; }

        /// <summary>Lấy tới vị trí này — vd phần selection/range "từ đây đến vị trí đó"</summary>
        public string? Through { get; init; }

        /// <summary>Xuất hiện trên trang này (1-based; -1 là trang cuối). Chỉ toc_inserted đọc được (cần live snapshot)</summary>
        public int? Page { get; init; }

        /// <summary>Có tính đoạn trắng</summary>
        public bool IncludeEmpty { get; init; }

        /// <summary>Có tính đoạn nằm trong bảng</summary>
        public bool IncludeTables { get; init; }

        /// <summary>
        /// Yields every problem found rather than stopping at the first, each prefixed with name.
        /// </summary>
        internal IEnumerable<string> Validate(string name)
        {
            // Count, Through, Until, IncludeEmpty and IncludeTables alone do not select anything,
            // so they do not count towards this rule.
            if (Section == null && Heading == null && Text == null && StartsWith == null && Contains == null && Index == null && Page == null)
                yield return $"{name} needs at least one of section, heading, text, startsWith, contains, index or page";
            // Zero is rejected because indexes are 1-based, with -1 meaning the last one.
            if (Index == 0) yield return $"{name}.index is 1-based (negative counts from the end)";
            // A null Count passes; only 0 or negative is rejected.
            if (Count is < 1) yield return $"{name}.count must be at least 1";
            if (Count != null && Through != null) yield return $"{name} takes count or through, not both";
        }

        /// <summary>Mô tả đoạn được chọn cho người đọc.</summary>
        public override string ToString()
        {
            // Parts are joined with ", ", so a selector with no describable fields gives an empty
            // string.
            var parts = new List<string>();
            if (Heading != null) parts.Add($"tiêu đề \"{Heading}\"");
            if (Section != null) parts.Add($"phần \"{Section}\"");
            // Only one quote is shown, taken from Text, then StartsWith, then Contains; the other
            // filters are still applied but not described.
            var quote = Text ?? StartsWith ?? Contains;
            if (quote != null) parts.Add($"đoạn \"{quote}\"");
            if (Index != null) parts.Add($"thứ {Index}");
            // Only -1 gets the "last page" wording; any other negative page is printed as a
            // number.
            if (Page != null) parts.Add(Page == -1 ? "ở trang cuối" : $"ở trang {Page}");
            return string.Join(", ", parts);
        }
    }

    /// <summary>Chọn bảng theo phần và nội dung ô đầu. Index: thứ tự sau khi lọc — 1-based, âm đếm từ cuối</summary>
    public sealed record TableLocator
    {
        public string? Section { get; init; }

        /// <summary>Kết thúc phạm vi ở đâu—giống ParagraphLocator.Until: paragraph—bảng sau đó không tính; heading/end—tính</summary>
        public string? Until { get; init; }

        /// <summary>Ô đầu tiên khớp đúng nội dung này (để phân biệt các bảng trong cùng một phần)</summary>
        public string? FirstCell { get; init; }

        public int? Index { get; init; }

        /// <summary>
        /// With no section, first cell or index the text falls back to "bảng đầu tiên", so the
        /// description is never empty.
        /// </summary>
        public override string ToString() => string.Join(", ", new[]
        {
            Section == null ? null : $"bảng trong phần \"{Section}\"",
            FirstCell == null ? null : $"bảng có ô đầu \"{FirstCell}\"",
            Index == null ? null : $"thứ {Index}",
        }.OfType<string>()) is { Length: > 0 } s ? s : "bảng đầu tiên";
    }

    /// <summary>Chọn đối tượng vẽ/hình/hộp văn bản/SmartArt/biểu đồ. Nhiều trường: và với nhau; Index thứ tự sau khi lọc (1-based, âm đếm từ cuối)</summary>
    public sealed record DrawingLocator
    {
        public DrawingTarget Kind { get; init; }

        public string? Section { get; init; }

        public string? Until { get; init; }

        /// <summary>Mô tả chữ (alt text)</summary>
        public string? AltText { get; init; }

        /// <summary>Tên object</summary>
        public string? Name { get; init; }

        public int? Index { get; init; }

        /// <summary>
        /// Never empty, because the kind name is always the first part.
        /// </summary>
        public override string ToString() => string.Join(", ", new[]
        {
            KindName(Kind),
            Section == null ? null : $"trong phần \"{Section}\"",
            AltText == null ? null : $"có mô tả \"{AltText}\"",
            Name == null ? null : $"tên \"{Name}\"",
            Index == null ? null : $"thứ {Index}",
        }.OfType<string>());

        /// <summary>
        /// Kinds not listed here are described with the generic word for an object.
        /// </summary>
        internal static string KindName(DrawingTarget kind) => kind switch
        {
            DrawingTarget.Picture => "ảnh",
            DrawingTarget.Shape => "hình vẽ",
            DrawingTarget.Textbox => "hộp văn bản",
            DrawingTarget.SmartArt => "SmartArt",
            DrawingTarget.Chart => "biểu đồ",
            DrawingTarget.Model3D => "mô hình 3D",
            _ => "đối tượng",
        };
    }
}
