using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Resolved bullet/number list level for a paragraph, flattened from the numId → abstractNumId
/// → per-level indirection: <see cref="NumId"/> is the paragraph's <c>w:numId</c>,
/// <see cref="AbstractNumId"/> is the shared <c>w:abstractNum</c> it references, and
/// <see cref="Definition"/> is the <see cref="ListLevel"/> at <see cref="Level"/> (nesting depth)
/// within that abstract numbering definition.
/// </summary>
internal sealed record ListMembership(int NumId, string AbstractNumId, int Level, ListLevel Definition);

/// <summary>
/// One node/step of a SmartArt diagram, reconstructed from a <c>data.xml</c>
/// <c>dgm:dataModel/dgm:ptLst/dgm:pt</c> element: <see cref="ModelId"/> is the point <c>modelId</c>
/// attribute, <see cref="Text"/> the concatenated <c>a:t</c> text runs,
/// and <see cref="Point"/> the raw <c>dgm:pt</c> element for deeper inspection.
/// </summary>
internal sealed record SmartArtNode(string ModelId, string Text, XElement Point);
