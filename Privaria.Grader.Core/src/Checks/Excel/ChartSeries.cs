using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Typed summary of one <c>c:ser</c>.</summary>
public sealed record ChartSeries(
    XElement Element,
    string? Name,        // <c:tx><c:v> or a literal <c:tx><c:strRef>  cached value
    string? NameRef,     // formula for <c:tx><c:strRef><c:f>
    string? CategoriesRef,
    string? ValuesRef);
