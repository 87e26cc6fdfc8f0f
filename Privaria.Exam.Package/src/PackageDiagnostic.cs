using Privaria.Exam.Package.Diagnostics;

namespace Privaria.Exam.Package;

/// <summary>加载一个试卷包时产生的一条诊断信息。</summary>
/// <param name="Kind">诊断分类。</param>
/// <param name="Path">相关文件或逻辑路径。</param>
/// <param name="Message">可读的说明。</param>
public sealed record PackageDiagnostic(DiagnosticKind Kind, string Path, string Message)
{
    /// <summary>返回诊断的可读表示。</summary>
    public override string ToString()
        => $"{Kind.ToString().ToLowerInvariant(),-9} {Path}  {Message}";
}
