using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Reads calibration samples in file name order.</summary>
internal static class WordSamples
{
    public static IEnumerable<T> Each<T>(DirectoryInfo samples, Func<string, WordDocumentView, T> read)
    {
        // Ordinal name order keeps entries the same on every platform and culture.
        foreach (FileInfo file in samples.EnumerateFiles("*.docx").OrderBy(f => f.Name, StringComparer.Ordinal))
        {
            using OpcPackageReader package = OpcPackageReader.Open(file.FullName);
            // The view is built while the package is open, and the package is disposed once the
            // caller moves to the next item, so read must finish with the view before returning.
            yield return read(Path.GetFileNameWithoutExtension(file.Name), WordDocumentView.Open(package));
        }
    }

    public static string? Note(DirectoryInfo samples, string key)
    {
        string path = Path.Combine(samples.FullName, "names.json");
        // A missing names.json, a missing key, or JSON that parses to null all give null.
        return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))?[key]?.GetValue<string>() : null;
    }
}

/// <summary>Finds a main part's table-of-contents fields and the gallery control that wraps them.</summary>
internal static class WordTocs
{
    /// <summary>
    /// Only fields whose kind is exactly "TOC" are kept.
    /// </summary>
    public static IReadOnlyList<WordField> Fields(WordDocumentView view)
        => [.. WordFields.All(view).Where(f => f.Kind == "TOC")];

    /// <summary>The nearest enclosing w:sdt that picked the table of contents.</summary>
    public static XElement? GalleryControl(WordField field)
        => field.Begin.Ancestors(WordNames.W + "sdt")
            .FirstOrDefault(s => WordNames.Val(
                s.Element(WordNames.W + "sdtPr")?.Element(WordNames.W + "docPartObj")
                    ?.Element(WordNames.W + "docPartGallery")) == "Table of Contents");
}
