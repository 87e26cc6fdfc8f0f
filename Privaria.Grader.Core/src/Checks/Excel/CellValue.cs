using System.Globalization;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// A value read out of a cell.
/// </summary>
/// <param name="Kind">The representation.</param>
/// <param name="Number">The value when <see cref="Kind"/> is a number or a boolean.</param>
/// <param name="Text">The value when <see cref="Kind"/> is text or an error code.</param>
public readonly record struct CellValue(CellValueKind Kind, double Number = 0, string Text = "")
{
    /// <summary>
    /// A blank cell.
    /// </summary>
    public static readonly CellValue Blank = new(CellValueKind.Blank);

    /// <summary>
    /// A number as the cell holds it.
    /// </summary>
    /// <param name="number">The value, in the units Excel uses for dates.</param>
    /// <returns>The number value.</returns>
    public static CellValue Of(double number) => new(CellValueKind.Number, number);

    /// <summary>
    /// Text as the cell holds it.
    /// </summary>
    /// <param name="text">The value.</param>
    /// <returns>The text value.</returns>
    public static CellValue Of(string text) => new(CellValueKind.Text, Text: text);

    /// <summary>
    /// A boolean.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The boolean value.</returns>
    public static CellValue Of(bool value) => new(CellValueKind.Bool, value ? 1 : 0);

    /// <summary>
    /// An error cell, carried by its code as it is stored.
    /// </summary>
    /// <param name="code">The code such as <c>#N/A</c>.</param>
    /// <returns>The error value.</returns>
    public static CellValue Error(string code) => new(CellValueKind.Error, Text: code);

    /// <summary>
    /// True when the cell is blank.
    /// </summary>
    public bool IsBlank => Kind is CellValueKind.Blank;

    /// <summary>
    /// True when there is nothing there, whether the cell is blank or an empty text cell.
    /// </summary>
    public bool IsEmpty => Kind is CellValueKind.Blank || Kind is CellValueKind.Text && Text.Length == 0;

    /// <summary>
    /// True when the cell holds a number.
    /// </summary>
    public bool IsNumber => Kind is CellValueKind.Number;

    /// <summary>
    /// The value as text, the way Excel shows it.
    /// </summary>
    /// <remarks>
    /// Numbers use <see cref="NumberMatcher.Format"/>. A blank cell is the empty string rather
    /// than <c>0</c>.
    /// </remarks>
    public string Display => Kind switch
    {
        CellValueKind.Blank => "",
        CellValueKind.Number => NumberMatcher.Format(Number),
        CellValueKind.Bool => Number != 0 ? "TRUE" : "FALSE",
        _ => Text,
    };

    /// <summary>
    /// The number this value amounts to, or null when it does not.
    /// </summary>
    /// <remarks>
    /// Booleans count as 0 or 1 the way Excel treats them in arithmetic. Blank counts as 0. Text
    /// counts only when it parses as a plain number.
    /// </remarks>
    /// <returns>The numeric value, or null when the cell holds something that is not a number.</returns>
    public double? AsNumber() => Kind switch
    {
        CellValueKind.Number or CellValueKind.Bool => Number,
        CellValueKind.Blank => 0,
        CellValueKind.Text when double.TryParse(Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) => parsed,
        _ => null,
    };

    /// <summary>
    /// Same as <see cref="Display"/> so a value reads well in a finding message.
    /// </summary>
    /// <returns>The displayed text.</returns>
    public override string ToString() => Display;
}
