/*
 * Tests engine rules that do not depend on one check. TaskResult.Combine ranks check statuses as
 * Error before Fail before Pass. CheckParameterBinder rejects bad check parameters with a
 * CheckParameterException. DocumentCache opens each document once per normalized path, also
 * remembers a failed open, and invalidates what it handed out once it is disposed.
 */
using System.Text.Json.Nodes;
using Privaria.Grader.Core.Checks;
using Privaria.Grader.Core.Checks.Common;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Tests.Core;

public sealed class EngineRulesTests
{
    [Theory]
    [InlineData(new GradeStatus[0], GradeStatus.Error)]
    [InlineData(new[] { GradeStatus.Pass, GradeStatus.Pass }, GradeStatus.Pass)]
    [InlineData(new[] { GradeStatus.Pass, GradeStatus.Fail }, GradeStatus.Fail)]
    [InlineData(new[] { GradeStatus.Fail, GradeStatus.Error, GradeStatus.Pass }, GradeStatus.Error)]
    public void TaskResult_Combine_puts_error_before_fail_before_pass(GradeStatus[] checks, GradeStatus expected) =>
        Assert.Equal(expected, TaskResult.Combine(checks));

    [Theory]
    [InlineData("""{"prop":"title","value":"x","colour":"red"}""", "colour")]
    [InlineData("""{"prop":"title"}""", "value")]
    [InlineData("""{"prop":"title","value":3}""", "value")]
    [InlineData("""{"prop":"colour","value":"x"}""", "prop 'colour' is not a document property; use one of title, subject, creator")]
    public void The_binder_rejects_unknown_keys_bad_values_and_Validate_problems(string json, string inMessage)
    {
        var error = Assert.Throws<CheckParameterException>(() =>
            CheckParameterBinder.Bind<DocPropertyEqualsParameters>(JsonNode.Parse(json)!.AsObject()));
        Assert.Contains(inMessage, error.Message);
    }

    [Fact]
    public void DocumentCache_opens_once_and_replays_a_failed_open()
    {
        using var temp = new TempFolder();
        string good = OoxmlBuilder.Minimal(temp.File("a.docx"), Privaria.Exam.Package.ExamApp.Word);
        string bad = temp.File("b.docx");
        File.WriteAllText(bad, "not a zip");
        var cache = new DocumentCache();

        // Paths are compared after normalization: "x/../a.docx" must give the same reader, and
        // "./b.docx" must hit the cached failure.
        OpcPackageReader package = cache.Package(good);
        var first = Assert.Throws<DocumentReadException>(() => cache.Package(bad));
        // Replacing b.docx with a good copy does not help, because the failed open is replayed and
        // the very same exception object is thrown again.
        File.Copy(good, bad, overwrite: true);
        var again = Assert.Throws<DocumentReadException>(() => cache.Package(Path.Combine(temp.Root, ".", "b.docx")));

        Assert.Same(package, cache.Package(Path.Combine(temp.Root, "x", "..", "a.docx")));
        Assert.Same(first, again);
        // After Dispose, both the cache and a reader it handed out throw ObjectDisposedException.
        cache.Dispose();
        Assert.Throws<ObjectDisposedException>(() => cache.Package(good));
        // The sum only gives the lambda a value, so that both PartNames and ReadXml are used after
        // disposal.
        Assert.Throws<ObjectDisposedException>(() => package.PartNames.Count() + package.ReadXml(package.MainPartName).ToString().Length);
    }
}
