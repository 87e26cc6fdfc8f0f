using Privaria.Exam.Package.Diagnostics;

namespace Privaria.Exam.Package;

/// <summary>加载 / 校验一个试卷包的结果。</summary>
/// <param name="PackageDir">被加载的目录。</param>
/// <param name="Package">解析出的试卷；结构错误时为 <see langword="null"/>。</param>
/// <param name="Diagnostics">所有诊断（含 schema 与语义层）。</param>
public sealed record ExamLoadResult(
    string PackageDir,
    ExamPackage? Package,
    IReadOnlyList<PackageDiagnostic> Diagnostics)
{
    /// <summary>包是否成功加载且无任何诊断。</summary>
    public bool IsValid => Package is not null && Diagnostics.Count == 0;

    /// <summary>包是否存在结构错误（该包无法正确读取）。存在时应拒绝使用该包。</summary>
    public bool HasStructureErrors
        => Diagnostics.Any(d => d.Kind == DiagnosticKind.Structure);
}
