/*
 * Identifies a single cell by its table, row and column.
 */
namespace Privaria.Grader.Core.Checks.Word;

internal sealed record WordCellPosition(WordTable Table, int Row, int Column);
