/*
 * Records for a parsed Word style and for run text; style property blocks are read from the XML
 * element on each access.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal sealed record WordStyle(
    string Id,
    string Type,
    string Name,
    string BasedOn,
    XElement Element)
{
    /// <summary>
    /// Null when the element lacks this child, as with the two properties below.
    /// </summary>
    public XElement ParagraphProperties
        => this.Element.Element(WordNames.W + "pPr");

    public XElement RunProperties
        => this.Element.Element(WordNames.W + "rPr");

    public XElement TableProperties
        => this.Element.Element(WordNames.W + "tblPr");

    /// <summary>
    /// True when the given name matches either the display name or the id.
    /// </summary>
    public bool Is(string name)
        => WordStyles.SameName(this.Name, name) || WordStyles.SameName(this.Id, name);
}

internal readonly record struct TextPiece(
    string Text,
    XElement Run);

internal sealed record TextMatch(
    IReadOnlyList<XElement> Runs,
    IReadOnlyList<WordParagraph> Paragraphs);
