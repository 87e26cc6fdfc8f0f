/*
 * Walks a live Word document over COM and records the total page count and, for every paragraph
 * except table end-of-row marks, the page on which that paragraph ends. It releases each COM
 * object it obtains along the way.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Privaria.Grader.Core.Live;

namespace Privaria.Office.Windows.Live;

[SupportedOSPlatform("windows")]
public static class WordLiveCollector
{
    private const int WdStatisticPages = 2;
    private const int WdActiveEndPageNumber = 3;
    private const int WdWithInTable = 12;

    public static WordLiveState Collect(dynamic document)
    {
        // Repagination comes first so that the page statistic and the per-paragraph page numbers
        // reflect the current layout.
        document.Repaginate();
        int pageCount = Convert.ToInt32(
            document.ComputeStatistics(WdStatisticPages));
        var pages = new List<int>();
        dynamic paragraphs = document.Paragraphs;
        try
        {
            dynamic? paragraph = paragraphs.First;
            while (paragraph is not null)
            {
                // The paragraph is held in its own variable so it can still be released after Next
                // has moved on, and Next returning null past the last paragraph ends the loop.
                dynamic current = paragraph;
                dynamic range = current.Range;
                try
                {
                    // End-of-row marks are skipped; they are not body paragraphs.
                    if (!IsEndOfRowMark(range))
                        pages.Add(Convert.ToInt32(
                            range.Information(WdActiveEndPageNumber)));
                }
                finally
                {
                    Marshal.ReleaseComObject(range);
                }
                paragraph = current.Next();
                Marshal.ReleaseComObject(current);
            }
        }
        finally
        {
            Marshal.ReleaseComObject(paragraphs);
        }
        return new WordLiveState { PageCount = pageCount, ParagraphPages = pages };
    }

    // An end-of-row mark lies within a table but covers no cell.
    private static bool IsEndOfRowMark(dynamic range)
    {
        // Outside a table no row mark is possible, so the Cells collection is fetched only for
        // ranges inside one.
        if (!(bool)range.Information(WdWithInTable))
            return false;
        dynamic cells = range.Cells;
        try
        {
            return (int)cells.Count == 0;
        }
        finally
        {
            Marshal.ReleaseComObject(cells);
        }
    }
}
