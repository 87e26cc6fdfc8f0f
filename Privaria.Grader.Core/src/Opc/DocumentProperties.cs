using System.Xml.Linq;

namespace Privaria.Grader.Core.Opc;

/// <summary>
/// The document properties of a package: core (docProps/core.xml), extended (app.xml) and custom
/// (custom.xml), each found through the package-level relationships. Names are camelCase
/// (<c>creator</c>, <c>lastModifiedBy</c>, <c>company</c>); a custom property is
/// <c>custom:&lt;name&gt;</c>.
/// </summary>
public sealed class DocumentProperties
{
    private static readonly string[] CoreRelationships =
    [
        "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties",
        "http://schemas.openxmlformats.org/officedocument/2006/relationships/metadata/core-properties",
    ];

    private static readonly string[] AppRelationships =
    [
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties",
        "http://purl.oclc.org/ooxml/officeDocument/relationships/extendedProperties",
    ];

    private static readonly string[] CustomRelationships =
    [
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties",
        "http://purl.oclc.org/ooxml/officeDocument/relationships/customProperties",
    ];

    private const string CustomPrefix = "custom:";

    /// <summary>The named core and extended properties, keyed by their camelCase names.</summary>
    private static readonly Dictionary<string, PropertyKey> Known = new[]
    {
        new PropertyKey(PropertySet.Core, "title"),
        new PropertyKey(PropertySet.Core, "subject"),
        new PropertyKey(PropertySet.Core, "creator"),
        new PropertyKey(PropertySet.Core, "keywords"),
        new PropertyKey(PropertySet.Core, "description"),
        new PropertyKey(PropertySet.Core, "lastModifiedBy"),
        new PropertyKey(PropertySet.Core, "revision"),
        new PropertyKey(PropertySet.Core, "category"),
        new PropertyKey(PropertySet.Core, "contentStatus"),
        new PropertyKey(PropertySet.Core, "language"),
        new PropertyKey(PropertySet.Core, "identifier"),
        new PropertyKey(PropertySet.Core, "version"),
        new PropertyKey(PropertySet.Core, "created"),
        new PropertyKey(PropertySet.Core, "modified"),
        new PropertyKey(PropertySet.Core, "lastPrinted"),
        new PropertyKey(PropertySet.App, "company"),
        new PropertyKey(PropertySet.App, "manager"),
        new PropertyKey(PropertySet.App, "template"),
        new PropertyKey(PropertySet.App, "hyperlinkBase"),
        new PropertyKey(PropertySet.App, "application"),
        new PropertyKey(PropertySet.App, "appVersion"),
    }.ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

    private readonly Dictionary<PropertySet, Dictionary<string, string>> values;

    private DocumentProperties(Dictionary<PropertySet, Dictionary<string, string>> values) => this.values = values;

    /// <summary>Every name <see cref="TryResolve"/> accepts besides <c>custom:&lt;name&gt;</c>.</summary>
    public static IEnumerable<string> KnownPropertyNames => Known.Keys;

    /// <summary>Maps a property name, case-insensitively, to its set and canonical name.</summary>
    public static bool TryResolve(string name, out PropertyKey key)
    {
        key = default;
        if (name.StartsWith(CustomPrefix, StringComparison.OrdinalIgnoreCase))
        {
            string custom = name[CustomPrefix.Length..].Trim();
            if (custom.Length == 0)
                return false;
            key = new PropertyKey(PropertySet.Custom, custom);
            return true;
        }
        return Known.TryGetValue(name, out key);
    }

    /// <summary>
    /// Reads the three property parts the package points at; a part the package lacks leaves its
    /// properties absent.
    /// </summary>
    public static DocumentProperties Read(OpcPackageReader package)
    {
        var values = new Dictionary<PropertySet, Dictionary<string, string>>
        {
            [PropertySet.Core] = Elements(package, CoreRelationships),
            [PropertySet.App] = Elements(package, AppRelationships),
            [PropertySet.Custom] = CustomProperties(package),
        };
        return new DocumentProperties(values);
    }

    /// <summary>The property's text, or null when the document does not have it.</summary>
    public string? Get(PropertyKey key) =>
        key.Name is not null && values.TryGetValue(key.Set, out var set) ? set.GetValueOrDefault(key.Name) : null;

    /// <summary>True when the property is absent or holds only blanks.</summary>
    public bool IsEmpty(PropertyKey key) => string.IsNullOrWhiteSpace(Get(key));

    private static IEnumerable<XDocument> Parts(OpcPackageReader package, string[] relationshipTypes) =>
        package.PackageRelationships()
            .Where(r => !r.IsExternal && relationshipTypes.Contains(r.Type) && package.HasPart(r.TargetPart!))
            .Select(r => package.ReadXml(r.TargetPart!));

    /// <summary>Core and extended properties are the root's child elements, named by local name.</summary>
    private static Dictionary<string, string> Elements(OpcPackageReader package, string[] relationshipTypes)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (XDocument part in Parts(package, relationshipTypes))
        {
            foreach (XElement element in part.Root?.Elements() ?? [])
                result.TryAdd(element.Name.LocalName, element.Value);
        }
        return result;
    }

    /// <summary>Custom properties are <c>property</c> elements whose one child holds the typed value.</summary>
    private static Dictionary<string, string> CustomProperties(OpcPackageReader package)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (XDocument part in Parts(package, CustomRelationships))
        {
            foreach (XElement property in part.Root?.Elements().Where(e => e.Name.LocalName == "property") ?? [])
            {
                if (property.Attribute("name")?.Value is { } name)
                    result.TryAdd(name, property.Elements().FirstOrDefault()?.Value ?? property.Value);
            }
        }
        return result;
    }
}
