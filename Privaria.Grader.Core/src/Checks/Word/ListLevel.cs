namespace Privaria.Grader.Core.Checks.Word;

using System.Xml.Linq;

/// <summary>
/// Represents a multilevel list level definition from a numbering part.
/// </summary>
/// <param name="Level">The ilvl value (0-8).</param>
/// <param name="Start">The starting number for this level.</param>
/// <param name="NumberFormat">The numFmt value (decimal, lowerLetter, bullet, etc.).</param>
/// <param name="LevelText">The lvlText pattern (%1.%2.%3. or bullet char).</param>
/// <param name="Restart">The number to restart from (null = no restart).</param>
/// <param name="ParagraphProperties">The pPr for this lvl (indentation).</param>
/// <param name="RunProperties">The rPr for this lvl (font).</param>
internal sealed record ListLevel(
    int Level,
    int Start,
    string NumberFormat,
    string LevelText,
    int? Restart,
    XElement? ParagraphProperties,
    XElement? RunProperties)
{
    /// <summary>
    /// Gets whether this is a bullet list level.
    /// </summary>
    public bool IsBullet => NumberFormat == "bullet";
}
