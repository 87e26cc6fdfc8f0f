/*
 * Builds calibration entries from the sample workbook cf-presets.xlsx, one per worksheet and keyed
 * by sheet name. For each sheet it takes that sheet's first "cellIs" conditional rule and uses its
 * dxfId to pick a differential format from the workbook styles. It reads the fill, font and border
 * colors from that format through ConditionalFormats.Color, resolving them against the workbook's
 * theme colors. Each resulting CfPreset is serialized to JSON with CalibrationTable's options.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

[CalibrationExtractor(ExamApp.Excel, "cf-presets")]
public sealed class CfPresetExtractor : ICalibrationExtractor
{
    public IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples)
    {
        var file = new FileInfo(Path.Combine(samples.FullName, "cf-presets.xlsx"));
        using var package = OpcPackageReader.Open(file.FullName);
        var workbook = new ExcelWorkbook(package);
        var entries = new List<CalibrationEntry>();
        foreach (var sheet in workbook.Worksheets)
        {
            // Only the first "cellIs" rule is used, and one sheet without such a rule aborts the
            // whole extraction.
            var rule = sheet.ConditionalRules.FirstOrDefault(r => r.Type == "cellIs") ??
                throw new InvalidDataException($"sheet {sheet.Name} has no Highlight Cells rule");
            // The fallback of -1 fails the range check below, as does any index past the end of
            // Dxfs.
            var dxfId = Xl.Int(rule.Rule.Attribute("dxfId")?.Value, -1);
            if (dxfId < 0 || dxfId >= workbook.Styles.Dxfs.Count)
                throw new InvalidDataException($"sheet {sheet.Name}: rule has no format");
            var dxf = workbook.Styles.Dxfs[dxfId];
            var theme = workbook.ThemeColors;
            // A bgColor anywhere in the format is preferred, and fgColor is used only when no
            // bgColor exists.
            var fill = ConditionalFormats.Color(dxf.Descendants(Xl.Main + "bgColor").FirstOrDefault() ?? dxf.Descendants(Xl.Main + "fgColor").FirstOrDefault(), theme);
            var font = ConditionalFormats.Color(dxf.Element(Xl.Main + "font")?.Element(Xl.Main + "color"), theme);
            var border = ConditionalFormats.Color(dxf.Element(Xl.Main + "border")?.Descendants(Xl.Main + "color").FirstOrDefault(), theme);
            var preset = new CfPreset
            {
                Fill = fill?.ToString(),
                Font = font?.ToString() is { } value ? [value] : null,
                Border = border?.ToString(),
            };
            entries.Add(new CalibrationEntry(sheet.Name, JsonSerializer.SerializeToNode(preset, CalibrationTable.JsonOptions)));
        }
        return entries;
    }
}
