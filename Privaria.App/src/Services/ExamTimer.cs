namespace Privaria.App.Services;

/// <summary>
/// Counts elapsed time and the remaining time against the exam limit.
/// </summary>
/// <remarks>
/// Monotonic: it counts with <see cref="TimeProvider.GetTimestamp"/>, so changing the
/// wall clock does not change how long a candidate has left. The start instant is
/// still recorded.
/// </remarks>
public sealed class ExamTimer
{
    private readonly TimeProvider _time;
    private long _startTimestamp;
    private TimeSpan? _stoppedAt;

    public ExamTimer(TimeProvider time, TimeSpan? limit)
    {
        _time = time;
        Limit = limit;
    }

    /// <summary>How long the exam is; <c>null</c> when unlimited.</summary>
    public TimeSpan? Limit { get; }

    public bool IsRunning { get; private set; }
    public DateTimeOffset StartedAt { get; private set; }

    public void Start()
    {
        // Start is one-shot: a timer that ran and was stopped cannot start again, because
        // _stoppedAt stays set.
        if (IsRunning || _stoppedAt != null)
        {
            throw new InvalidOperationException("the timer was already started");
        }

        // The timestamp drives Elapsed; StartedAt is wall-clock and only recorded, so a clock
        // change between these two lines does not move the remaining time.
        _startTimestamp = _time.GetTimestamp();
        StartedAt = _time.GetUtcNow();
        IsRunning = true;
    }

    public void Stop()
    {
        if (!IsRunning)
        {
            return;
        }

        // Elapsed is read while IsRunning is still true, so the frozen value is the real running
        // time, not zero.
        _stoppedAt = Elapsed;
        IsRunning = false;
    }

    /// <summary>
    /// Before Start this is zero; after Stop it stays at the stopped value, so Remaining and
    /// IsExpired stop moving too.
    /// </summary>
    public TimeSpan Elapsed => _stoppedAt ?? (IsRunning
        ? _time.GetElapsedTime(_startTimestamp)
        : TimeSpan.Zero);

    /// <summary>
    /// The time left; <c>null</c> when unlimited. Never negative: past the limit
    /// it is <see cref="TimeSpan.Zero"/> and <see cref="IsExpired"/> is true.
    /// </summary>
    public TimeSpan? Remaining => Limit is { } limit
        ? TimeSpan.FromTicks(Math.Max(0, (limit - Elapsed).Ticks))
        : null;

    /// <summary>
    /// Expiry is inclusive: at exactly the limit, Remaining is zero and this is already true.
    /// </summary>
    public bool IsExpired => Limit is { } limit && Elapsed >= limit;
}
