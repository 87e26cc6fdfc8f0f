using Privaria.App.Api;

namespace Privaria.App.Services;

/// <summary>
/// Attempt results that could not be shipped, kept until they can be.
/// </summary>
/// <remarks>
/// Shipping is not part of the exam itself: the candidate keeps their work and can
/// leave. So a failed submission is not a reason to delay the exam or to make them
/// repeat an answer that is already written — it is a reason to keep the result on
/// disk and go again at the next opportunity.
/// </remarks>
public sealed class ResultQueue
{
    /// <summary>
    /// Gates the whole of <see cref="FlushAsync"/> so only one flush is in flight at a
    /// time. Enqueueing is an atomic-rename write, so it needs no lock of its own.
    /// </summary>
    private readonly SemaphoreSlim _flushGate = new(1, 1);

    private static readonly System.Text.Json.JsonSerializerOptions Json = new(ApiJson.Options)
    {
        WriteIndented = true,
    };

    public ResultQueue(string directory)
    {
        Folder = directory;
    }

    public string Folder { get; }

    /// <summary>Where results the server never accepted are put, out of the retry path.</summary>
    private string RejectedDirectory => Path.Combine(Folder, "rejected");

    /// <summary>
    /// Store a submission for later.
    /// </summary>
    public void Enqueue(string userId, AttemptSubmission submission)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId);

        // Creating the folder here lets Enqueue run on a first start with nothing queued yet.
        Directory.CreateDirectory(Folder);

        // One file per attempt id, so enqueueing the same attempt again replaces the earlier entry
        // instead of adding a duplicate.
        var target = FileFor(submission.AttemptId);
        var temp = target + ".tmp";
        // The user id is stored with the submission so Pending and FlushAsync can filter per user
        // in a shared folder.
        File.WriteAllText(temp, System.Text.Json.JsonSerializer.Serialize(
            new QueuedAttempt(userId, DateTimeOffset.UtcNow, submission), Json));

        // Same directory, so this is a rename and the file becomes visible whole or not
        // at all. The process may be killed at any moment.
        File.Move(temp, target, overwrite: true);
    }

    /// <summary>Everything queued that belongs to <paramref name="userId"/>, oldest first.</summary>
    public IReadOnlyList<QueuedAttempt> Pending(string userId)
    {
        if (!Directory.Exists(Folder))
        {
            return [];
        }

        var result = new List<QueuedAttempt>();
        // Only *.json is listed, so a leftover .tmp from an interrupted Enqueue is never read as a
        // result.
        foreach (var file in Directory.EnumerateFiles(Folder, "*.json"))
        {
            try
            {
                var entry = System.Text.Json.JsonSerializer.Deserialize<QueuedAttempt>(
                    File.ReadAllText(file), Json);
                // Entries of other users are left on disk untouched for their own flush.
                if (entry is not null && entry.UserId == userId)
                {
                    result.Add(entry);
                }
            }
            catch (System.Text.Json.JsonException ex)
            {
                // Leaving one bad file in place would make every flush throw, and then
                // nothing valid behind it would ever be sent. Move it aside instead.
                AppLog.Write($"queued result {Path.GetFileName(file)} is unreadable, moved aside: {ex.Message}");
                MoveToRejected(file);
            }
        }

        // Order comes from the stored QueuedAt time, not from directory listing order.
        return result.OrderBy(p => p.QueuedAt).ToList();
    }

    /// <summary>
    /// Send everything queued for <paramref name="userId"/>, oldest first.
    /// </summary>
    /// <returns>Counts, so the caller can tell the candidate how far it got.</returns>
    public async Task<FlushResult> FlushAsync(
        string userId,
        Func<AttemptSubmission, CancellationToken, Task> send,
        CancellationToken ct = default)
    {
        // Only one flush at a time: two flushes reading the same directory at once
        // would send the same result twice.
        await _flushGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The list is read once under the gate; anything enqueued during the flush waits for
            // the next one.
            var pending = Pending(userId);
            var sent = 0;
            var rejected = 0;
            ApiException? lastError = null;

            foreach (var entry in pending)
            {
                try
                {
                    await send(entry.Submission, ct).ConfigureAwait(false);
                    // The file is deleted only after send returns, so a crash between the two
                    // resends the result rather than losing it.
                    if (StillHolds(entry))
                        File.Delete(FileFor(entry.Submission.AttemptId));
                    sent++;
                }
                catch (ApiException ex) when (!ex.IsRetryable)
                {
                    // The server has made its decision. Retrying gets the same answer
                    // every time, so holding the file would just clog the queue.
                    AppLog.Write($"attempt {entry.Submission.AttemptId} rejected by the server: {ex.Code} {ex.Message}");
                    if (StillHolds(entry))
                        MoveToRejected(FileFor(entry.Submission.AttemptId));
                    rejected++;
                    lastError = ex;
                }
                catch (ApiException ex)
                {
                    // A retryable failure. Stop here so the results are sent in order.
                    lastError = ex;
                    break;
                }
            }

            // Left counts the retryable failure and everything after it; for example 5 pending, 2
            // sent, 1 rejected, then a break leaves 2.
            return new FlushResult(sent, rejected, pending.Count - sent - rejected, lastError);
        }
        finally
        {
            _flushGate.Release();
        }
    }

    private string FileFor(Guid attemptId) => Path.Combine(Folder, $"{attemptId:N}.json");

    /// <summary>
    /// Whether the attempt's file is still the entry the flush read: the same attempt enqueued
    /// again while its older version was being sent is a newer file, left for the next flush.
    /// </summary>
    private bool StillHolds(QueuedAttempt entry)
    {
        var file = FileFor(entry.Submission.AttemptId);
        return File.Exists(file) && System.Text.Json.JsonSerializer.Deserialize<QueuedAttempt>(
            File.ReadAllText(file), Json)?.QueuedAt == entry.QueuedAt;
    }

    /// <summary>
    /// Used for both unreadable and rejected files; an existing file of the same name in the
    /// rejected folder is overwritten.
    /// </summary>
    private void MoveToRejected(string file)
    {
        try
        {
            Directory.CreateDirectory(RejectedDirectory);
            File.Move(file, Path.Combine(RejectedDirectory, Path.GetFileName(file)), overwrite: true);
        }
        catch (IOException ex)
        {
            // The file stays where it is and is dealt with again next time.
            AppLog.Write($"could not move {file} aside: {ex.Message}");
        }
    }
}
