using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Calibrates the SmartArt effect shared by every node of each sample.</summary>
[CalibrationExtractor(ExamApp.Word, "smartart-effects")]
public sealed class SmartArtEffectExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        List<CalibrationEntry> entries = [];
        entries.AddRange(WordSamples.Each(samples, (key, view) =>
        {
            // Only the first SmartArt drawing of each sample is read; First throws when the sample
            // has none.
            WordSmartArt art = WordSmartArt.Open(view.Drawings.First(d => d.Kind == DrawingKind.SmartArt));
            var nodes = art.NodeShapes().Select(s => SmartArtEffects.Read(s.Item2)).ToList();
            // An empty node list is rejected here too, so nodes[0] below always exists; every node
            // must carry exactly the same effect entries in the same order.
            if (nodes.Count == 0 || nodes.Any(e => !e.SequenceEqual(nodes[0])))
            {
                throw new InvalidDataException($"{key}: SmartArt nodes do not share one effect");
            }

            // Bevel samples keep only the bevel preset; all others keep everything but the bevel.
            SortedDictionary<string, string> reset = key.StartsWith("bevel-", StringComparison.Ordinal)
                ? new SortedDictionary<string, string>(StringComparer.Ordinal) { ["bevelT.prst"] = nodes[0]["bevelT.prst"] }
                : new SortedDictionary<string, string>(
                    nodes[0].Where(e => e.Key != "bevelT.prst").ToDictionary(),
                    StringComparer.Ordinal);

            // A key such as "preset-3" becomes the name "Preset 3"; other keys are used as the
            // name unchanged.
            string name = key.StartsWith("preset-", StringComparison.Ordinal) ? $"Preset {key["preset-".Length..]}" : key;
            return new CalibrationEntry(key, StyleSetExtractor.ToJsonNode(new SmartArtEffectFingerprint(name, reset)));
        }));
        return [.. entries];
    }
}

/// <summary>Calibrates the SmartArt colour gallery: scheme suffix to its English variant name.</summary>
[CalibrationExtractor(ExamApp.Word, "smartart-colors")]
public sealed class SmartArtColorsExtractor : ICalibrationExtractor
{
    // English names for the colour scheme suffixes.
    private static readonly string[] AccentVariants =
        ["Colored Outline", "Colored Fill", "Gradient Range", "Gradient Loop", "Transparent Gradient Range"];
    private static readonly string[] Colorful =
        ["Colorful - Accent Colors", "Colorful Range - Accent Colors 2 to 3",
         "Colorful Range - Accent Colors 3 to 4", "Colorful Range - Accent Colors 4 to 5",
         "Colorful Range - Accent Colors 5 to 6"];
    private static readonly string[] Primary = ["Dark 1 Outline", "Dark 2 Outline", "Dark 2 Fill"];

    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        JsonArray ordered = JsonNode.Parse(File.ReadAllText(Path.Combine(samples.FullName, "colors.json")))!.AsArray();
        List<CalibrationEntry> entries = [];
        // Entries keep the order of colors.json rather than being sorted.
        foreach (JsonNode? choice in ordered)
        {
            string uri = choice!["Id"]!.GetValue<string>();
            string suffix = uri.Split('/').Last();
            string name = English(suffix) ?? suffix;
            entries.Add(new CalibrationEntry(suffix, StyleSetExtractor.ToJsonNode(new SmartArtColorsFingerprint(
                name, uri, choice["Name"]?.GetValue<string>()))));
        }

        return entries;
    }

    private static string? English(string suffix)
    {
        string[] parts = suffix.Split('_');
        // Only two-part suffixes with a numeric variation reach the accent tables, such as
        // "accent2_4", which gives "Gradient Loop - Accent 2".
        if (parts.Length == 2 && int.TryParse(parts[1], out int variation))
        {
            // accent0 has its own table of three names, so it must be tested before the general
            // accent rule, which would otherwise name it Accent 0.
            if (parts[0] == "accent0" && variation is >= 1 and <= 3)
            {
                return Primary[variation - 1];
            }

            if (parts[0].StartsWith("accent", StringComparison.Ordinal)
                && int.TryParse(parts[0]["accent".Length..], out int accent)
                && variation is >= 1 and <= 5)
            {
                return $"{AccentVariants[variation - 1]} - Accent {accent}";
            }
        }

        // The colorful number picks a table entry directly, so "colorful3" gives "Colorful Range -
        // Accent Colors 3 to 4".
        if (suffix.StartsWith("colorful", StringComparison.Ordinal)
            && int.TryParse(suffix["colorful".Length..], out int choice)
            && choice is >= 1 and <= 5)
        {
            return Colorful[choice - 1];
        }

        // Unknown suffixes fall back to the raw suffix in Extract.
        return null;
    }
}

/// <summary>A SmartArt effect preset: its name and the flattened effect markup every node shares.</summary>
internal sealed record SmartArtEffectFingerprint(string Name, IReadOnlyDictionary<string, string> Effects);

/// <summary>A SmartArt colour scheme: its English name, its definition uri and the name the sample's Office showed.</summary>
internal sealed record SmartArtColorsFingerprint(string Name, string Uri, string? LocalizedName);

/// <summary>Flattens the effect markup of a SmartArt node's shape properties.</summary>
internal static class SmartArtEffects
{
    /// <summary>The spPr children that hold effects.</summary>
    private static readonly string[] Containers = ["effectLst", "scene3d", "sp3d"];

    /// <summary>
    /// Every attribute below a:effectLst, a:scene3d and a:sp3d becomes one entry keyed by the
    /// element path under the container and the attribute name, e.g. "bevelT.prst" or
    /// "outerShdw.srgbClr.val". The first spPr that sets a key wins, so the node's own spPr goes
    /// before those of its presentations.
    /// </summary>
    public static SortedDictionary<string, string> Read(IReadOnlyList<XElement> spPrs)
    {
        SortedDictionary<string, string> effects = new(StringComparer.Ordinal);
        foreach (XElement spPr in spPrs)
        {
            foreach (XElement container in spPr.Elements().Where(e => e.Name.Namespace == WordNames.A && Containers.Contains(e.Name.LocalName)))
            {
                foreach (XElement element in container.Descendants())
                {
                    string path = string.Join(".", element.AncestorsAndSelf().TakeWhile(e => e != container).Reverse().Select(e => e.Name.LocalName));
                    foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    {
                        effects.TryAdd(path + "." + attribute.Name.LocalName, attribute.Value);
                    }
                }
            }
        }

        return effects;
    }
}
