using System;
using System.Collections.Generic;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>一個儲存格的期望文字（位置以列號與欄號表達，從 1 開始）。</summary>
public sealed record TableCellText
{
    /// <summary>期望的列號（從 1 開始）。</summary>
    public required int Row { get; init; }

    /// <summary>期望的欄號（從 1 開始）。</summary>
    public required int Column { get; init; }

    /// <summary>該儲存格在請求座標下期望的文字。</summary>
    public required string Text { get; init; }
}

/// <summary>
/// 表格結構/內容型檢查的參數。
/// <para>表格限制包括 <see cref="Rows"/>、<see cref="Columns"/> 與 <see cref="Cells"/> 中的項目；
/// <see cref="AbsentText"/> 為補充條件。</para>
/// </summary>
public sealed record TableStructureParameters
{
    /// <summary>要檢查的投影片。</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>
    /// 投影片上要檢查第幾個含表格的 shape（1-based）；可為空。
    /// </summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>限制列數；若提供，表格的列數必須與此值一致。</summary>
    public int? Rows { get; init; }

    /// <summary>限制欄數；若提供，表格的欄數必須與此值一致。</summary>
    public int? Columns { get; init; }

    /// <summary>
    /// 限制指定儲存格的文字是否必須為指定值（位置以列號與欄號表達，從 1 開始）。
    /// </summary>
    public IReadOnlyList<TableCellText> Cells { get; init; } = Array.Empty<TableCellText>();

    /// <summary>限制表格內文完全不包含這些文字。</summary>
    public IReadOnlyList<string> AbsentText { get; init; } = Array.Empty<string>();
}
