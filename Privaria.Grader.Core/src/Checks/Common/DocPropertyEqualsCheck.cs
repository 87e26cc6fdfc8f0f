/*
 * Grades whether one document property in a Word, Excel or PowerPoint package matches the required
 * value. The property name is resolved to a key, the value is read from the context's properties,
 * and text matching decides the result.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Common;

/// <summary>Thuộc tính tài liệu (OPC core/app) so với giá trị yêu cầu.</summary>
[Check(ExamApp.Word, "doc_property_equals")]
[Check(ExamApp.Excel, "doc_property_equals")]
[Check(ExamApp.PowerPoint, "doc_property_equals")]
public sealed class DocPropertyEqualsCheck : ICheck<DocPropertyEqualsParameters>
{
    public CheckResult Evaluate(CheckContext context, DocPropertyEqualsParameters parameters)
    {
        DocumentProperties.TryResolve(parameters.Prop, out var key);
        string? actual = context.Properties.Get(key);
        // The parameters object also supplies the text matching options.
        bool ok = TextMatcher.Matches(parameters.Value, actual, parameters);
        // A null actual value selects the "property missing" message; any other mismatch quotes
        // the value found.
        return CheckResult.From(ok,
            $"Thuộc tính '{parameters.Prop}' đúng giá trị yêu cầu.",
            actual is null
                ? $"Tài liệu chưa có thuộc tính '{parameters.Prop}'."
                : $"Thuộc tính '{parameters.Prop}' là \"{actual}\", chưa đúng giá trị yêu cầu.",
            parameters.Value, actual);
    }
}
