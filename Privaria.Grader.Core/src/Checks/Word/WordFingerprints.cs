/*
 * Builds string fingerprints of XML fragments so that two fragments compare equal when they differ
 * only in attribute order, namespace prefixes or declarations, or the listed revision and
 * identifier attributes. Canonical walks the element tree recursively through Append, and
 * TextEffects applies it to each known w14 effect found on a run's properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Canonical XML forms for comparing fragments regardless of attribute order,
/// namespace declarations and revision or identifier attributes.
/// </summary>
internal static class WordFingerprints
{
    /// <summary>
    /// Matched by local name only, so these attributes are dropped whatever namespace they carry.
    /// </summary>
    private static readonly HashSet<string> IgnoredAttributes = new HashSet<string>
    {
        "rsidR", "rsidRPr", "rsidDel", "rsidRDefault", "rsidP", "rsidTr",
        "paraId", "textId", "id", "modelId", "cxnId",
    };

    public static string Canonical(XElement element)
    {
        StringBuilder builder = new StringBuilder();
        Append(element, builder);
        return builder.ToString();
    }

    private static void Append(XElement element, StringBuilder builder)
    {
        builder.Append('<').Append(element.Name.LocalName);
        // Attributes are written by local name in ordinal order, so the same attributes in any
        // order produce the same string.
        foreach (XAttribute attr in element.Attributes()
            .Where(a => !a.IsNamespaceDeclaration && !IgnoredAttributes.Contains(a.Name.LocalName))
            .OrderBy(a => a.Name.LocalName, StringComparer.Ordinal))
        {
            builder.Append(' ').Append(attr.Name.LocalName).Append("=\"").Append(attr.Value).Append('"');
        }

        builder.Append('>');
        // Only child elements are visited, so text content never enters the fingerprint.
        foreach (XElement child in element.Elements())
        {
            Append(child, builder);
        }

        builder.Append("</").Append(element.Name.LocalName).Append('>');
    }

    /// <summary>The text effect elements looked up on a run's properties.</summary>
    public static readonly string[] TextEffectElements =
    {
        "glow", "shadow", "reflection", "textOutline", "textFill", "scene3d", "props3d",
    };

    public static SortedDictionary<string, string> TextEffects(PropertyChain runProperties)
    {
        // Ordinal key order makes the entries enumerate identically for equal effect sets; an
        // effect that is absent gets no key.
        SortedDictionary<string, string> effects = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (string name in TextEffectElements)
        {
            XElement? effect = runProperties.Element(WordNames.W14 + name);
            if (effect != null)
            {
                effects[name] = Canonical(effect);
            }
        }

        return effects;
    }
}
