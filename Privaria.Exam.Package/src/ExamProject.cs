namespace Privaria.Exam.Package;

/// <summary>One document of the paper with the tasks performed in it.</summary>
public sealed class ExamProject
{
    /// <summary>
    /// Must be unique across the paper, compared ordinally.
    /// </summary>
    public required string ProjectId { get; init; }
    public required LocalizedText Title { get; init; }
    public LocalizedText? Intro { get; init; }

    /// <summary>
    /// The document the student starts from. Usually a single path; a task that needs several
    /// documents at once lists more than one - serialised as an array and read as a list.
    /// </summary>
    public required FileList StartFile { get; init; }

    /// <summary>
    /// A different start file for a given language.
    /// </summary>
    public IReadOnlyDictionary<string, FileList>? StartFileByLanguage { get; init; }

    /// <summary>
    /// Defaults to empty, so an omitted "resources" needs no null check.
    /// </summary>
    public IReadOnlyList<ExamResource> Resources { get; init; } = Array.Empty<ExamResource>();
    /// <summary>
    /// An empty list passes the content rules. Only each task must have a check.
    /// </summary>
    public required IReadOnlyList<ExamTask> Tasks { get; init; }

    /// <summary>The file or files the student starts from in a given language.</summary>
    public FileList StartFilesFor(string language) =>
        StartFileByLanguage is not null && StartFileByLanguage.TryGetValue(language, out var files) ? files : StartFile;

    /// <summary>Every distinct file named as a start, in the order they are given.</summary>
    public IEnumerable<string> AllStartFiles() =>
        StartFile.Concat(StartFileByLanguage?.Values.SelectMany(f => f) ?? []).Distinct(StringComparer.Ordinal);
}

/// <summary>Material handed to the student, such as spreadsheet data or photos to insert.</summary>
public sealed class ExamResource
{
    /// <summary>
    /// Must be a '/'-separated relative path to a student file inside the package. No extension is
    /// required.
    /// </summary>
    public required string Path { get; init; }

    public ResourceFolder? InstallTo { get; init; }
}
