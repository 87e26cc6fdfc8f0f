using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Reading PresentationML that is wrapped in Markup Compatibility.
/// <para>
/// A shape, a table, a picture, a chart — almost any element the authors reach for —
/// may legitimately sit inside an <c>mc:AlternateContent</c>.
/// </para>
/// <para>
/// <see cref="Resolve"/> prefers the <c>Choice</c>, and falls back to the <c>Fallback</c>
/// only where the choice is missing.
/// </para>
/// </summary>
internal static class Markup
{
    /// <summary>
    /// Yields elements in document order, replacing each AlternateContent with the resolved
    /// children of one branch. Nested wrappers inside that branch are resolved recursively.
    /// </summary>
    public static IEnumerable<XElement> Resolve(IEnumerable<XElement> elements)
    {
        foreach (XElement element in elements)
        {
            if (element.Name != PptNs.Mc + "AlternateContent")
            {
                yield return element;
                continue;
            }

            // A wrapper with neither Choice nor Fallback contributes nothing rather than failing.
            XElement? branch = element.Element(PptNs.Mc + "Choice") ?? element.Element(PptNs.Mc + "Fallback");
            foreach (XElement inner in Resolve(branch?.Elements() ?? []))
                yield return inner;
        }
    }
}
