/*
 * Opens an OOXML zip package read-only, indexes its entries by normalized part name and parses
 * [Content_Types].xml up front, so content-type lookups need no further reads. Part names are
 * normalized to one leading slash and forward slashes, and all lookups ignore case. Relationships
 * are read lazily from the matching _rels .rels part, their targets are resolved against the
 * source part, and the result is cached per source. Construction goes through Open, which wraps
 * the listed I/O, zip and XML failures in DocumentReadException. Disposing the reader disposes the
 * archive, which also closes the file stream. Hashing gives lowercase hex SHA-256 digests of parts
 * or files.
 */
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Opc;

/// <summary>
/// Reader for the OPC package (zip) an OOXML document lives in. The package is read only.
/// </summary>
public sealed class OpcPackageReader : IDisposable
{
    public const string OfficeDocumentRelationship =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

    public const string StrictOfficeDocumentRelationship =
        "http://purl.oclc.org/ooxml/officeDocument/relationships/officeDocument";

    private const string PackageRoot = "/";

    private const string ContentTypesEntry = "[Content_Types].xml";

    private static readonly XNamespace ContentTypesNs =
        "http://schemas.openxmlformats.org/package/2006/content-types";

    private static readonly XNamespace RelationshipsNs =
        "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>
    /// With DTDs prohibited, a part containing a DOCTYPE raises XmlException, which Load wraps.
    /// With no resolver, nothing outside the part is fetched. Comments are left out of the loaded
    /// trees.
    /// </summary>
    private static readonly XmlReaderSettings XmlSettings = new()
    {
        DtdProcessing = DtdProcessing.Prohibit,
        XmlResolver = null,
        IgnoreComments = true
    };

    private readonly ZipArchive archive;
    private readonly Dictionary<string, ZipArchiveEntry> parts;
    private readonly Dictionary<string, string> defaultContentTypes;
    private readonly Dictionary<string, string> overrideContentTypes;
    /// <summary>
    /// Filled on the first Relationships call for each source and never cleared, which holds
    /// because the archive is opened only for reading.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<OpcRelationship>> relationshipCache =
        new(StringComparer.OrdinalIgnoreCase);

    private OpcPackageReader(string path, ZipArchive archive)
    {
        FilePath = path;
        this.archive = archive;
        parts = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
        // Directory entries, whose names end in '/', are skipped, so "word/document.xml" becomes
        // the key "/word/document.xml". If two entries map to the same key ignoring case, the
        // later one wins.
        foreach (ZipArchiveEntry entry in archive.Entries.Where(e => !e.FullName.EndsWith('/')))
            parts["/" + entry.FullName.TrimStart('/')] = entry;

        if (!parts.TryGetValue(PackageRoot + ContentTypesEntry, out ZipArchiveEntry? contentTypes))
            throw new DocumentReadException(path, "[Content_Types].xml is missing, so this is not an Office document");

        XElement types = Load(contentTypes, ContentTypesEntry).Root!;
        // Default keys are extensions without the dot, matched ignoring case.
        defaultContentTypes = types.Elements(ContentTypesNs + "Default")
            .Where(e => e.Attribute("Extension") != null && e.Attribute("ContentType") != null)
            .ToDictionary(e => e.Attribute("Extension")!.Value, e => e.Attribute("ContentType")!.Value,
                StringComparer.OrdinalIgnoreCase);
        // GroupBy plus Last keeps the last of duplicate PartName overrides, where ToDictionary
        // alone would throw. Keys are stored as written, so normalized lookups match PartName
        // values written with their leading slash.
        overrideContentTypes = types.Elements(ContentTypesNs + "Override")
            .Where(e => e.Attribute("PartName") != null && e.Attribute("ContentType") != null)
            .GroupBy(e => e.Attribute("PartName")!.Value, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last().Attribute("ContentType")!.Value, StringComparer.OrdinalIgnoreCase);
    }

    public string FilePath { get; }

    /// <summary>All part names, root-relative, in archive order.</summary>
    public IEnumerable<string> PartNames => parts.Keys.Where(p => !p.Equals(PackageRoot + ContentTypesEntry, StringComparison.OrdinalIgnoreCase));

    public static OpcPackageReader Open(string path)
    {
        FileStream? file = null;
        try
        {
            // This sharing mode lets the file be read while another process has it open for
            // writing or deletes it.
            file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var archive = new ZipArchive(file, ZipArchiveMode.Read, leaveOpen: false);
            // If the constructor throws, including its own DocumentReadException, the archive and
            // its stream are disposed first. That exception is not in the filter below, so it
            // propagates unwrapped.
            try { return new OpcPackageReader(path, archive); }
            catch { archive.Dispose(); throw; }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or XmlException)
        {
            // Covers a failure inside the ZipArchive constructor, where no archive owns the stream
            // yet. A second Dispose on a FileStream already closed by the archive does nothing.
            file?.Dispose();
            // Missing files and directories get a short message; other failures keep their own.
            throw new DocumentReadException(path,
                ex is FileNotFoundException or DirectoryNotFoundException ? "file not found" : ex.Message, ex);
        }
    }

    /// <summary>The package-level relationship to the main document part.</summary>
    public string MainPartName
    {
        get
        {
            // The first internal relationship of either the transitional or the strict
            // officeDocument type wins.
            OpcRelationship? relationship = PackageRelationships().FirstOrDefault(r =>
                r.Type is OfficeDocumentRelationship or StrictOfficeDocumentRelationship && !r.IsExternal);
            return relationship?.TargetPart
                ?? throw new DocumentReadException(FilePath, "the package has no main document part");
        }
    }

    public bool HasPart(string partName) => parts.ContainsKey(Normalize(partName));

    /// <summary>The explicit or default content type of a part; override wins over default.</summary>
    public string? ContentType(string partName)
    {
        partName = Normalize(partName);
        if (overrideContentTypes.TryGetValue(partName, out string? overrideType))
            return overrideType;
        // Example: "word\media\a.PNG" becomes "/word/media/a.PNG"; with no override it looks up
        // "PNG" among the defaults, yielding null if none matches.
        string extension = Path.GetExtension(partName).TrimStart('.');
        return defaultContentTypes.GetValueOrDefault(extension);
    }

    public Stream OpenPart(string partName) => Entry(partName).Open();

    public XDocument ReadXml(string partName) => Load(Entry(partName), partName);

    /// <summary>The part as XML, or null when it does not exist.</summary>
    public XDocument? TryReadXml(string partName) => parts.TryGetValue(Normalize(partName), out ZipArchiveEntry? entry)
        ? Load(entry, partName) : null;

    public string Sha256(string partName)
    {
        using Stream stream = OpenPart(partName);
        return Hashing.Sha256(stream);
    }

    /// <summary>The relationships declared at package level (root "/").</summary>
    public IReadOnlyList<OpcRelationship> PackageRelationships() => Relationships("/");

    /// <summary>Relationships declared by the given part; source "/" means the package root.</summary>
    public IReadOnlyList<OpcRelationship> Relationships(string sourcePartName)
    {
        string source = sourcePartName == "/" ? "/" : Normalize(sourcePartName);
        if (relationshipCache.TryGetValue(source, out IReadOnlyList<OpcRelationship>? cached))
            return cached;
        string relsPart = RelationshipsPartName(source);
        // A missing .rels part yields an empty list, which is cached too. A Relationship element
        // lacking Id, Type or Target throws instead.
        var list = TryReadXml(relsPart)?.Root?.Elements(RelationshipsNs + "Relationship")
            .Select(r => ReadRelationship(source, r, relsPart)).ToList()
            ?? new List<OpcRelationship>();
        relationshipCache[source] = list;
        return list;
    }

    /// <summary>OPC target part names of all internal relationships of the given type.</summary>
    public IEnumerable<string> RelatedParts(string sourcePartName, string relationshipType) =>
        Relationships(sourcePartName).Where(r => r.Type == relationshipType && !r.IsExternal).Select(r => r.TargetPart!);

    public void Dispose() => archive.Dispose();

    /// <summary>Resolves a relationship target (relative, possibly with a fragment) against its part.</summary>
    public static string ResolveTarget(string sourcePartName, string target)
    {
        // The fragment after '#' is dropped, percent-escapes are decoded and backslashes become
        // slashes before the path is combined.
        string path = Uri.UnescapeDataString(target.Split('#')[0]).Replace('\\', '/');
        string baseDir = sourcePartName == "/" ? "" : sourcePartName[..(sourcePartName.LastIndexOf('/') + 1)];
        // An absolute target ignores the source directory.
        string combined = path.StartsWith('/') ? path : baseDir + path;
        var stack = new List<string>();
        foreach (string segment in combined.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // ".." at the root is dropped rather than rejected. Example: source
            // "/word/document.xml" and target "../media/a.png#x" give "/word/../media/a.png",
            // which resolves to "/media/a.png".
            if (segment == "..") { if (stack.Count > 0) stack.RemoveAt(stack.Count - 1); }
            else if (segment != ".") stack.Add(segment);
        }
        return "/" + string.Join('/', stack);
    }

    private static string RelationshipsPartName(string source)
    {
        if (source == "/")
            return "/_rels/.rels";
        int slash = source.LastIndexOf('/');
        // Example: "/word/document.xml" maps to "/word/_rels/document.xml.rels".
        return source[..(slash + 1)] + "_rels/" + source[(slash + 1)..] + ".rels";
    }

    private OpcRelationship ReadRelationship(string source, XElement element, string relsPart)
    {
        string? id = element.Attribute("Id")?.Value;
        string? type = element.Attribute("Type")?.Value;
        string? target = element.Attribute("Target")?.Value;
        if (id == null || type == null || target == null)
            throw new DocumentReadException(FilePath, relsPart + " has a relationship without Id, Type or Target");
        // External targets get no resolved part name, which is why RelatedParts filters them out
        // before using TargetPart.
        bool external = string.Equals(element.Attribute("TargetMode")?.Value, "External", StringComparison.OrdinalIgnoreCase);
        return new OpcRelationship(id, type, target, external, external ? null : ResolveTarget(source, target));
    }

    private ZipArchiveEntry Entry(string partName)
    {
        // A missing part throws here; TryReadXml is the route that returns null instead.
        if (!parts.TryGetValue(Normalize(partName), out ZipArchiveEntry? entry))
            throw new DocumentReadException(FilePath, "part " + partName + " not found");
        return entry;
    }

    private XDocument Load(ZipArchiveEntry entry, string partName)
    {
        try
        {
            using Stream stream = entry.Open();
            using var reader = XmlReader.Create(stream, XmlSettings);
            return XDocument.Load(reader);
        }
        catch (Exception ex) when (ex is XmlException or InvalidDataException or IOException)
        {
            throw new DocumentReadException(FilePath, "part " + partName + " cannot be read: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Only slashes are normalized here; "." and ".." segments are resolved only by ResolveTarget.
    /// </summary>
    private static string Normalize(string partName) =>
        "/" + partName.Replace('\\', '/').TrimStart('/');
}

/// <summary>A document could not be read; carries the absolute file path for the message.</summary>
public sealed class DocumentReadException(string filePath, string message, Exception? inner = null)
    : Exception(message, inner)
{
    /// <summary>
    /// Holds the path exactly as passed to Open; it is not made absolute here.
    /// </summary>
    public string FilePath { get; } = filePath;
}

public static class Hashing
{
    /// <summary>
    /// Reads the stream from its current position to the end and returns 64 lowercase hex
    /// characters.
    /// </summary>
    public static string Sha256(Stream stream) => Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(stream));

    public static string Sha256File(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Sha256(stream);
    }
}
