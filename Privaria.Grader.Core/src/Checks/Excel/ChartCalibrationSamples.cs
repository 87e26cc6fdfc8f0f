using System.Text.RegularExpressions;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Read-out of the chart calibration samples in a samples folder: every
/// <c>&lt;family&gt;-&lt;kind&gt;.xlsx</c> workbook and the charts it holds.
/// </summary>
internal static partial class ChartCalibrationSamples
{
    /// <summary>
    /// One sample per (kind, element) pair, in a stable order: the kinds sorted by file name, the
    /// elements in their natural numeric order (<c>Series10</c> after <c>Series9</c>).
    /// </summary>
    public static IEnumerable<(string Kind, string Element, ExcelChart Chart)> Read(
        DirectoryInfo samples, string family)
    {
        // Ordinal sort keeps the kind order the same on every machine and culture, so the
        // calibration table comes out identical each run.
        var files = samples.GetFiles($"{family}-*.xlsx")
            .OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
        if (files.Count == 0)
            throw new FileNotFoundException($"no {family}-<kind>.xlsx samples in {samples.FullName}");
        foreach (var f in files)
        {
            // The kind is the file name after "<family>-", e.g. "layouts-bar.xlsx" with family
            // "layouts" gives "bar".
            string kind = Path.GetFileNameWithoutExtension(f.Name)[(family.Length + 1)..];
            using var package = OpcPackageReader.Open(f.FullName);
            var workbook = new ExcelWorkbook(package);
            var charts = workbook.Charts.ToList();
            // Charts are ordered by their host name with the trailing number zero-padded, so a
            // workbook's own chart order does not matter.
            foreach (var chart in charts.OrderBy(c => PresetOrder(c.Host.Name)))
                yield return (kind, chart.Host.Name, chart);
        }
    }

    /// <summary>
    /// Pads only the final digit run to four places, e.g. "Series9" becomes "Series0009" and sorts
    /// before "Series0010"; five or more digits are left as they are.
    /// </summary>
    private static string PresetOrder(string name) =>
        TrailingNumber().Replace(name, m => m.Value.PadLeft(4, '0'));

    [GeneratedRegex("\\d+$")]
    private static partial Regex TrailingNumber();
}
