using System.Reflection;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Calibration;

/// <summary>
/// Marks an extractor class with the calibration table it produces.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class CalibrationExtractorAttribute : Attribute
{
    /// <summary>
    /// App and Table together form the lookup key in Find, so each pair may appear on only one
    /// class.
    /// </summary>
    public CalibrationExtractorAttribute(ExamApp app, string table)
    {
        App = app;
        Table = table;
    }

    public ExamApp App { get; }
    public string Table { get; }
}

/// <summary>
/// Which extractor fills which calibration table — found by attribute — plus their
/// instantiation.
/// </summary>
public static class CalibrationExtractors
{
    /// <summary>
    /// All [CalibrationExtractor]-marked classes in the given assembly, keyed by the
    /// (app, table) they produce. Two extractors claiming one table is a wiring bug.
    /// </summary>
    public static IReadOnlyDictionary<(ExamApp App, string Table), Type> Find(Assembly? assembly = null)
    {
        Dictionary<(ExamApp, string), Type> found = [];
        // With no assembly given, only the assembly that defines ICalibrationExtractor is scanned;
        // extractors living elsewhere need their assembly passed in.
        foreach (Type type in (assembly ?? typeof(ICalibrationExtractor).Assembly).GetTypes())
        {
            CalibrationExtractorAttribute? attribute = type.GetCustomAttribute<CalibrationExtractorAttribute>();
            if (attribute is null)
            {
                continue;
            }

            // Rejecting misfits here means Create's Activator call and its cast cannot fail later
            // for a type Find returned.
            if (!typeof(ICalibrationExtractor).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) is null)
            {
                throw new InvalidOperationException($"{type} is marked [CalibrationExtractor] but is not a concrete ICalibrationExtractor with a parameterless constructor.");
            }

            // A duplicate (app, table) pair throws instead of silently keeping one of the two,
            // naming both classes in the message.
            if (!found.TryAdd((attribute.App, attribute.Table), type))
            {
                throw new InvalidOperationException($"Calibration table {attribute.App}/{attribute.Table} has two extractors: {found[(attribute.App, attribute.Table)]} and {type}.");
            }
        }

        return found;
    }

    /// <summary>Instantiate a located extractor type.</summary>
    public static ICalibrationExtractor Create(Type extractor) =>
        (ICalibrationExtractor)Activator.CreateInstance(extractor)!;
}
