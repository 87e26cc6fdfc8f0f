/*
 * Reads a PowerPoint presentation's print options over late-bound COM and returns the copy count,
 * the collate flag and a named output type as a PowerPointLiveState.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Privaria.Grader.Core.Live;

namespace Privaria.Office.Windows.Live;

public static class PowerPointLiveCollector
{
    [SupportedOSPlatform("windows")]
    public static PowerPointLiveState Collect(dynamic presentation)
    {
        // PrintOptions is released in the finally block even when a read throws, while the
        // presentation stays owned by the caller.
        dynamic print = presentation.PrintOptions;
        try
        {
            return new PowerPointLiveState
            {
                Print = new PowerPointPrintSettings
                {
                    Copies = Convert.ToInt32(print.NumberOfCopies),
                    Collate = Convert.ToInt32(print.Collate) != 0,
                    OutputType = OutputTypeName(Convert.ToInt32(print.OutputType))
                }
            };
        }
        finally
        {
            Marshal.ReleaseComObject(print);
        }
    }

    // PowerPoint numbers the print output types from 1.
    private static readonly string[] OutputTypeNames =
    [
        "slides", "twoSlideHandouts", "threeSlideHandouts", "sixSlideHandouts",
        "notesPages", "outline", "buildSlides", "fourSlideHandouts",
        "nineSlideHandouts", "oneSlideHandouts"
    ];

    /// <summary>
    /// For example, 1 gives "slides" and 10 gives "oneSlideHandouts", while 0 or 11 gives
    /// "unknown-0" or "unknown-11" instead of throwing.
    /// </summary>
    public static string OutputTypeName(int value)
        => value >= 1 && value <= OutputTypeNames.Length
            ? OutputTypeNames[value - 1]
            : $"unknown-{value}";
}
