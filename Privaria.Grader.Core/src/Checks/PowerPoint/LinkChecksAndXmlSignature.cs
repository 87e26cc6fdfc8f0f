/*
 * Grades PowerPoint tasks on text hyperlinks and zoom links, and provides a helper that records
 * and compares XML element structure. HyperlinkOnTextCheck finds the runs holding the given text
 * on a slide and resolves each run's click relationship to an external target. It fails unless
 * every run points to the expected URL and any optional forbidden text is gone from the slide.
 * XmlSignature flattens an element tree into path-keyed attribute maps and lists recorded paths or
 * attribute values that differ now. ZoomLinkCheck collects the slide and section ids referenced
 * inside zoom shapes of the requested kind and compares them with either target slides or section
 * names.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Một chữ được gán siêu liên kết mong đợi.
/// </summary>
[Check(ExamApp.PowerPoint, "hyperlink_on_text")]
internal sealed class HyperlinkOnTextCheck : PptCheck<HyperlinkOnTextParameters>
{
    protected override CheckResult Grade(PptContext context, HyperlinkOnTextParameters parameters)
    {
        PptSlide slide = context.Slide(parameters.Slide);
        var runs = TextRuns.Find(slide, parameters.Text)
                   ?? throw new CheckFailedException(
                       $"Không tìm thấy chữ \"{parameters.Text}\" trên {slide}.");

        List<string?> textLinks =
        [.. runs
            .Select(r =>
            {
                // rId is null when the run has no rPr or hlinkClick element, so an unlinked run
                // reaches the relationship lookup with a null id.
                var rId = r.Element(PptNs.A + "rPr")?
                    .Element(PptNs.A + "hlinkClick")?
                    .Attribute(PptNs.R + "id")?.Value;
                OpcRelationship? rel =
                slide.Presentation.Relationship(slide.PartName, rId);
                // Only external relationships yield a target; internal jumps and missing links
                // become null, which the URL test below counts as a failure.
                return rel switch
                {
                    { IsExternal: true } => rel.Target,
                    _ => null
                };
            }),
        ];

        // Distinct keeps the message short: three runs where two link to X and one has no link
        // show as "X, không có liên kết".
        var shownLinks = string.Join(", ", textLinks
            .Select(t => t ?? "không có liên kết").Distinct());

        // Every run must carry a matching external link, so text split across runs fails if even
        // one part is unlinked.
        if (!textLinks.All(t => t != null && TextMatcher.UrlMatches(parameters.Url, t)))
        {
            return CheckResult.Fail(
                $"Chữ \"{parameters.Text}\" chưa liên kết tới {parameters.Url}.",
                expected: parameters.Url, actual: shownLinks);
        }

        // The optional forbidden text is searched loosely in the whole slide text, not only in the
        // matched runs.
        if (parameters.AbsentText is { } absent
            && TextMatcher.Contains(slide.Text, absent, SlideSelector.Loose))
        {
            return CheckResult.Fail(
                $"Trên {slide} vẫn còn chữ \"{absent}\".",
                expected: parameters.Url, actual: shownLinks);
        }

        return CheckResult.Pass(
            $"Chữ \"{parameters.Text}\" liên kết đúng tới {parameters.Url}.",
            expected: parameters.Url, actual: shownLinks);
    }
}

internal static class XmlSignature
{
    /// <summary>
    /// Ghi lại cấu trúc của một nút XML: mỗi phần tử con được lưu theo đường dẫn
    /// (name, name[2], name/child...), giá trị là các thuộc tính của phần tử đó.
    /// </summary>
    public static JsonObject Capture(XElement root, params string[] skip)
    {
        var signature = new JsonObject();
        Walk(root, "", signature, skip);
        return signature;
    }

    /// <summary>
    /// Liệt kê những chỗ khác với cấu trúc đã ghi lại.
    /// </summary>
    public static IReadOnlyList<string> Differences(XElement? root, JsonObject signature)
    {
        // A null root is treated as an empty capture, so every recorded path is then reported
        // missing.
        var now = root is null ? [] : Capture(root);
        var differences = new List<string>();
        // Only recorded paths are checked; elements that exist now but were not recorded are
        // ignored.
        foreach (var (path, expected) in signature)
        {
            if (now[path] is not JsonObject actual)
            {
                differences.Add($"thiếu {path}"); /* phần tử thiếu */
                continue;
            }
            // A null recorded value means no attributes are required for that path.
            foreach (var (attribute, wanted) in expected?.AsObject() ?? [])
            {
                // An attribute missing now gives null and prints as ∅; extra attributes present
                // now are ignored.
                var value = actual[attribute]?.GetValue<string>();
                var need = wanted?.GetValue<string>();
                if (value != need)
                    differences.Add($"{path}@{attribute}={value ?? "∅"} (cần {need})");
            }
        }
        return differences;
    }

    /// <summary>
    /// Recurses depth-first, adding one entry per non-skipped element, with each child's path built
    /// from its parent's path plus "/".
    /// </summary>
    private static void Walk(XElement element, string prefix,
        JsonObject signature, string[] skip)
    {
        var counts = new Dictionary<string, int>();
        foreach (var child in element.Elements())
        {
            var name = child.Name.LocalName;
            if (skip.Contains(name)) continue;

            // Counters are per parent, so children p, p, r become "p", "p[2]", "r". Skipped names
            // are not counted, and their subtrees are left out entirely.
            var count = counts[name] = counts.GetValueOrDefault(name) + 1;
            var path = prefix + name + (count > 1 ? $"[{count}]" : "");
            var attributes = new JsonObject();
            // Namespace declarations are excluded, and keys use the local name only, so same-named
            // attributes from different namespaces overwrite each other.
            foreach (var attribute in child.Attributes().Where(a => !a.IsNamespaceDeclaration))
                attributes[attribute.Name.LocalName] = attribute.Value;
            signature[path] = attributes;
            Walk(child, path + "/", signature, skip);
        }
    }
}

/// <summary>
/// Sử dụng cho các công cụ zoom
/// </summary>
[Check(ExamApp.PowerPoint, "zoom_link_targets")]
internal sealed class ZoomLinkCheck : PptCheck<ZoomLinkParameters>
{
    protected override CheckResult Grade(PptContext context, ZoomLinkParameters parameters)
    {
        // Compares two booleans: it throws when both lists are empty or when both are filled.
        if (parameters.Targets.Count == 0 == (parameters.Sections.Count == 0))
            throw new CheckParameterException(
                "give exactly one of targets (slides) or sections (names)");

        var presentation = context.Presentation;
        var slide = context.Slide(parameters.Slide);
        // Any kind other than Slide or Section is treated as a summary zoom.
        var kind = parameters.Kind switch
        {
            ZoomKind.Slide => ShapeKind.SlideZoom,
            ZoomKind.Section => ShapeKind.SectionZoom,
            _ => ShapeKind.SummaryZoom,
        };
        var zooms = slide.Shapes.Where(s => s.Kind == kind).ToList();
        if (zooms.Count == 0)
            return CheckResult.Fail($"{slide} chưa có {Name(parameters.Kind)}.");

        // Các slides gốc
        var linked = new List<uint>();
        var linkedSections = new List<PptSection>();
        // Scans every descendant of all matching zooms; an element with a numeric sldId counts as
        // a slide target and skips the section lookup.
        foreach (var element in zooms.SelectMany(z => z.Element.Descendants()))
        {
            if (uint.TryParse(element.Attribute("sldId")?.Value,
                                NumberStyles.None, CultureInfo.InvariantCulture, out var slideId))
            {
                linked.Add(slideId);
                continue;
            }

            /* sectionId trỏ tới một section; slide đầu của section được tính là đích */
            if (element.Attribute("sectionId")?.Value is { } sectionId
                && presentation.Sections.FirstOrDefault(
                    s => string.Equals(s.Id, sectionId, StringComparison.OrdinalIgnoreCase))
                   is { } section)
            {
                linkedSections.Add(section);
                // A section's first slide counts as a target only for section and summary zooms;
                // an empty section adds no slide.
                if (section.SlideIds.Count > 0
                    && parameters.Kind is not ZoomKind.Slide)
                    linked.Add(section.SlideIds[0]);
            }
        }

        string expected;
        string actual;
        bool ok;
        if (parameters.Sections.Count > 0)
        {
            expected = PptText.List(parameters.Sections);
            actual = PptText.List(linkedSections.Select(s => s.Name).Distinct());
            // Passes only when the number of distinct linked section names equals the requested
            // count and each requested name loosely matches some linked section.
            ok = linkedSections.Select(s => s.Name).Distinct().Count() == parameters.Sections.Count
                 && parameters.Sections.All(n =>
                     linkedSections.Any(s => TextMatcher.Matches(n, s.Name, SlideSelector.Loose)));
        }
        else
        {
            var targets = parameters.Targets.Select(context.Slide).ToList();
            expected = PptText.Slides(targets.Select(t => t.Index));
            // Slide ids not found in the presentation become index 0, and they remain in the
            // comparison.
            var linkedIndexes = linked.Distinct().Select(id =>
                presentation.Slides.FirstOrDefault(s => s.Id == id)?.Index ?? 0).ToList();
            actual = PptText.Slides(linkedIndexes);
            // The comparison ignores order: targets [3, 5] match links to slides 5 and 3, while
            // any extra or missing slide fails.
            ok = linkedIndexes.Order().SequenceEqual(
                targets.Select(t => t.Index).Order());
        }

        return CheckResult.From(ok,
            $"{Name(parameters.Kind)} trên {slide} liên kết đúng.",
            $"{Name(parameters.Kind)} trên {slide} liên kết tới {actual}, cần {expected}.",
            expected, actual);
    }

    private static string Name(ZoomKind kind) => kind switch
    {
        ZoomKind.Slide => "Slide Zoom",
        ZoomKind.Section => "Section Zoom",
        _ => "Summary Zoom",
    };
}
