using System;
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Privaria.Office.Windows;

/// <summary>
/// One thread in COM's single-threaded apartment, where queued work runs in order.
/// Office drivers share one instead of each spawning their own.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class StaWorker : IDisposable
{
    private readonly Thread _thread;
    private readonly BlockingCollection<Action> _queue = [];

    /// <summary>
    /// Starts the thread. Nothing consumes the queue until it does, so COM can only be
    /// touched once this has returned.
    /// </summary>
    public StaWorker(string name)
    {
        _thread = new Thread(Run) { IsBackground = true, Name = name };
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    /// <summary>
    /// Runs <paramref name="work"/> on the apartment and returns its result. Waiting is the
    /// point: the drivers are synchronous and a task would be returned only to be awaited.
    /// </summary>
    public T Invoke<T>(string operation, TimeSpan timeout, Func<T> work)
    {
        // Continuations run asynchronously so that completing the task never runs a waiter's code
        // on the apartment thread.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(() =>
        {
            try
            {
                completion.SetResult(work());
            }
            catch (Exception error)
            {
                completion.SetException(error);
            }
        });
        // After a timeout the queued work still runs later. Its result then lands on a task nobody
        // observes.
        if (!((IAsyncResult)completion.Task).AsyncWaitHandle.WaitOne(timeout))
        {
            // The COM call may still be blocked. Fail the caller now, because waiting any
            // longer only converts a detectable defect into a hung host thread.
            throw new OfficeTimeoutException(operation, timeout);
        }

        // Rethrows the exception from the apartment with its original type, not wrapped in an
        // AggregateException.
        return completion.Task.GetAwaiter().GetResult();
    }

    /// <summary>Queues the work and returns at once, for events that need no answer.</summary>
    public void Post(Action work)
    {
        try
        {
            // Add throws InvalidOperationException once CompleteAdding has been called in Dispose.
            _queue.Add(work);
        }
        catch (InvalidOperationException)
        {
            // Disposal ended the apartment. An event arriving afterwards has nowhere to deliver.
        }
    }

    private void Run()
    {
        // The loop ends only after CompleteAdding is called and the queue has drained. Work
        // already queued still runs during disposal.
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try
            {
                work();
            }
            catch (Exception)
            {
                // Posted work has no caller to report to (Invoke catches its own), and an escaping
                // exception would end the thread and leave every later Invoke to time out.
            }
        }
    }

    public void Dispose()
    {
        _queue.CompleteAdding();
        // The join is bounded because a blocked COM call would otherwise hang disposal. The thread
        // is a background thread, so it cannot keep the process alive.
        _thread.Join(TimeSpan.FromSeconds(5));
    }
}
