namespace Privaria.Exam.Package.Diagnostics;

/// <summary>Structure: the document could not be read in its expected shape. Content: a rule over the whole package failed.</summary>
public enum DiagnosticKind
{
    Structure,
    Content
}
