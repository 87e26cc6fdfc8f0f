using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Represents a cell format record (xf) from the cellXfs collection.
/// </summary>
public sealed record CellFormat(
    int NumFmtId,
    int FontId,
    int FillId,
    int BorderId,
    int? XfId,
    XElement? Alignment);

/// <summary>
/// Represents a named cell style from cellStyles.
/// </summary>
public sealed record NamedCellStyle(
    string Name,
    int XfId,
    int? BuiltinId);
