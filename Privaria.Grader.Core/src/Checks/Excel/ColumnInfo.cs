/*
 * Holds one column span, Min through Max, with its width and visibility settings.
 */
using Privaria.Grader.Core.Checks;

namespace Privaria.Grader.Core.Checks.Excel;

public sealed record ColumnInfo(int Min, int Max, double? Width, bool CustomWidth, bool Hidden);
