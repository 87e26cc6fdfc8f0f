using System.IO;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Calibration;

/// <summary>
/// Turns a pool of reference-solution packages into calibration facts.
/// Extractors are located by the [CalibrationExtractor] attribute.
/// </summary>
public interface ICalibrationExtractor
{
    /// <summary>
    /// Returns one entry per calibration fact found in the samples directory.
    /// </summary>
    IReadOnlyList<CalibrationEntry> Extract(DirectoryInfo samples);
}
