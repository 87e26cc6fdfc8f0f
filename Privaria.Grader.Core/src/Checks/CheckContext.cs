using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks;

/// <summary>
/// What a check is evaluated against: the candidate's document and optionally the original
/// start document, plus whatever live snapshot the run produced.
/// </summary>
public sealed class CheckContext
{
    /// <summary>
    /// fileIndex must be within WorkFiles; an out-of-range index throws here rather than later.
    /// </summary>
    internal CheckContext(ExamApp app, GradingInput input, DocumentCache documents, int fileIndex)
    {
        App = app;
        Input = input;
        Documents = documents;

        // File N of the work list pairs with file N of the start list.
        DocumentPath = input.WorkFiles[fileIndex];
        // Start files may be fewer than work files; a missing partner leaves StartPath null and
        // only StartPackage then fails.
        StartPath = fileIndex < input.StartFiles.Count ? input.StartFiles[fileIndex] : null;
    }

    public ExamApp App { get; }
    public GradingInput Input { get; }
    public DocumentCache Documents { get; }
    public string DocumentPath { get; }
    public string? StartPath { get; }

    /// <summary>The candidate's document, taken from the shared document cache.</summary>
    public OpcPackageReader Package => Documents.Package(DocumentPath);

    /// <summary>Document properties for the candidate's document, cached per document.</summary>
    public DocumentProperties Properties =>
        Documents.GetOrAdd(DocumentPath, _ => DocumentProperties.Read(Package));

    /// <summary>The original start document; an error when none was supplied.</summary>
    public OpcPackageReader StartPackage =>
        Documents.Package(StartPath ?? throw new CheckErrorException("Check này cần tệp đề gốc nhưng không được cung cấp.", null));

    /// <summary>
    /// The live snapshot for this run, or an error when the run produced none.
    /// </summary>
    public LiveSnapshot Live => Input.LiveSnapshot
        ?? throw new CheckErrorException("Check này cần trạng thái Office lúc chấm (live snapshot) nhưng không có.", null);
}
