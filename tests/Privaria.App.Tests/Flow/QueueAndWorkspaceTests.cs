/*
 * Tests ResultQueue, which stores unsent attempt results per user in a folder. It also tests
 * WorkspacePreparer, which copies a project's start files and resources into place and removes
 * them again. The queue tests flush through a sender delegate. They check send order, the rejected
 * folder, and what stays queued after a network failure or a re-enqueue during a send. The
 * workspace tests check copying, restoring from an index, and that clean-up removes only folders
 * the preparer created.
 */
using System.Net;
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;

namespace Privaria.App.Tests.Flow;

public sealed class QueueAndWorkspaceTests : IDisposable
{
    private readonly FlowExam _exam = new();

    public void Dispose() => _exam.Dispose();

    /// <summary>
    /// A fresh attempt id per call. The score is the only field the tests use to tell entries
    /// apart.
    /// </summary>
    private static AttemptSubmission Submission(int score) => new(
        Guid.NewGuid(), "flow-1", 1, AttemptMode.Exam, "vi", DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, 60, score, []);

    [Fact]
    public async Task A_flush_sends_in_order_moves_rejected_results_aside_and_keeps_the_rest_after_a_network_failure()
    {
        var queue = new ResultQueue(Path.Combine(_exam.Root, "queue"));
        var sent = new List<int>();
        foreach (var score in new[] { 1, 2, 3, 4 })
        {
            queue.Enqueue("u1", Submission(score));
            // Spaced out so the four entries are not made in the same instant and the expected
            // order 1 to 4 holds.
            await Task.Delay(5);
        }
        // Another user's entry, which a flush for u1 must not touch.
        queue.Enqueue("u2", Submission(9));

        var result = await queue.FlushAsync("u1", (s, _) =>
        {
            // A 422 rejection moves that entry aside and the flush goes on. A network failure
            // stops the flush, leaving 3 and 4 queued.
            if (s.Score == 2) throw new ApiException(HttpStatusCode.UnprocessableEntity, "invalid", "no");
            if (s.Score == 3) throw ApiException.Network(new HttpRequestException("offline"));
            sent.Add(s.Score);
            return Task.CompletedTask;
        });

        // Sent 1 (score 1), rejected 1 (score 2), remaining 2 (scores 3 and 4).
        Assert.Equal((1, 1, 2), (result.Sent, result.Rejected, result.Remaining));
        Assert.True(result.LastError!.IsNetworkError);
        Assert.Equal([1], sent);
        Assert.Equal([3, 4], queue.Pending("u1").Select(p => p.Submission.Score));
        Assert.Single(Directory.GetFiles(Path.Combine(queue.Folder, "rejected")));
        Assert.Single(queue.Pending("u2"));

        // Once the sender succeeds, both remaining entries go.
        var later = await queue.FlushAsync("u1", (s, _) => Task.CompletedTask);
        Assert.Equal((2, 0, 0), (later.Sent, later.Rejected, later.Remaining));
    }

    [Fact]
    public async Task An_attempt_enqueued_again_while_a_flush_sends_its_older_version_stays_queued()
    {
        var queue = new ResultQueue(Path.Combine(_exam.Root, "queue"));
        var attempt = Submission(1);
        queue.Enqueue("u1", attempt);

        await queue.FlushAsync("u1", async (s, _) =>
        {
            await Task.Delay(5);
            // The same attempt id with a new score, queued while the older copy is being sent.
            queue.Enqueue("u1", attempt with { Score = 2 });
        });

        // The newer version is still pending after the flush, so the flush did not drop it along
        // with the copy it sent.
        Assert.Equal(2, queue.Pending("u1").Single().Submission.Score);
    }

    [Fact]
    public void An_unreadable_queue_file_is_moved_aside_instead_of_blocking_the_queue()
    {
        var queue = new ResultQueue(Path.Combine(_exam.Root, "queue"));
        queue.Enqueue("u1", Submission(5));
        // A truncated JSON file among the queue files.
        File.WriteAllText(Path.Combine(queue.Folder, "broken.json"), "{");

        // Reading the queue skips the broken file and moves it into rejected.
        Assert.Single(queue.Pending("u1"));
        Assert.True(File.Exists(Path.Combine(queue.Folder, "rejected", "broken.json")));
    }

    [Fact]
    public void Prepare_copies_the_start_files_and_restore_puts_them_back_from_an_index()
    {
        var project = _exam.Package.Projects[0];
        var prepared = _exam.Workspace.Prepare(_exam.PackageDir, project, "vi");
        // Work copies go under WorkRoot/<projectId>, while the start files stay in the package
        // folder.
        Assert.Equal([Path.Combine(_exam.WorkRoot, "p1", "p1.docx")], prepared.WorkFiles);
        Assert.Equal([Path.Combine(_exam.PackageDir, "p1.docx")], prepared.StartFiles);

        File.WriteAllText(prepared.WorkFiles[0], "edited");
        // Restoring from index 1 skips the only file, at index 0, so the edit stays. The default
        // restores every file.
        WorkspacePreparer.RestoreFiles(prepared, fromIndex: 1);
        Assert.Equal("edited", File.ReadAllText(prepared.WorkFiles[0]));
        WorkspacePreparer.RestoreFiles(prepared);
        Assert.Equal(File.ReadAllBytes(prepared.StartFiles[0]), File.ReadAllBytes(prepared.WorkFiles[0]));

        // Preparing again discards the earlier edits.
        File.WriteAllText(prepared.WorkFiles[0], "edited");
        // A second Prepare overwrites the edited work copy with the start file.
        prepared = _exam.Workspace.Prepare(_exam.PackageDir, project, "vi");
        Assert.Equal(File.ReadAllBytes(prepared.StartFiles[0]), File.ReadAllBytes(prepared.WorkFiles[0]));
    }

    [Fact]
    public void Clean_up_removes_only_the_folders_the_app_created()
    {
        var pictures = Path.Combine(_exam.Root, "Pictures");
        var documents = Path.Combine(_exam.Root, "Documents");
        // A FolderName folder the user already had in Documents, holding a file of their own.
        Directory.CreateDirectory(Path.Combine(documents, WorkspacePreparer.FolderName));
        File.WriteAllText(Path.Combine(documents, WorkspacePreparer.FolderName, "mine.txt"), "user's");
        var workspace = new WorkspacePreparer(_exam.WorkRoot, f => f switch
        {
            ResourceFolder.Pictures => pictures,
            ResourceFolder.Documents => documents,
            _ => "",
        });
        // Adds two resources to p1: one installed into Pictures and one into Documents.
        var exam = FlowExam.ExamJson.Replace(
            "\"startFile\": \"p1.docx\",",
            "\"startFile\": \"p1.docx\", \"resources\": [ { \"path\": \"logo.png\", \"installTo\": \"pictures\" }, { \"path\": \"notes.txt\", \"installTo\": \"documents\" } ],");
        File.WriteAllText(Path.Combine(_exam.PackageDir, "exam.json"), exam);
        File.WriteAllText(Path.Combine(_exam.PackageDir, "logo.png"), "png");
        File.WriteAllText(Path.Combine(_exam.PackageDir, "notes.txt"), "txt");

        // Package is reloaded from the rewritten exam.json, so project 0 now lists the resources.
        var prepared = workspace.Prepare(_exam.PackageDir, _exam.Package.Projects[0], "vi");
        Assert.Equal(
            [Path.Combine(pictures, WorkspacePreparer.FolderName, "logo.png"), Path.Combine(documents, WorkspacePreparer.FolderName, "notes.txt")],
            prepared.Resources.Select(r => r.Destination));
        // CleanUp removes the work root and the Pictures folder it created. It keeps the Documents
        // folder that existed before, including the resource installed into it.
        workspace.CleanUp();

        Assert.False(Directory.Exists(_exam.WorkRoot));
        Assert.False(Directory.Exists(Path.Combine(pictures, WorkspacePreparer.FolderName)));
        Assert.True(File.Exists(Path.Combine(documents, WorkspacePreparer.FolderName, "mine.txt")));
        Assert.True(File.Exists(Path.Combine(documents, WorkspacePreparer.FolderName, "notes.txt")));
    }
}
