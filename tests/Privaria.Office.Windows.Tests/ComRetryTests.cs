using System.Reflection;
using System.Runtime.InteropServices;

namespace Privaria.Office.Windows.Tests;

public class ComRetryTests
{
    private const int CallRejected = unchecked((int)0x80010001);
    private const int RetryLater = unchecked((int)0x8001010A);
    private const int ServerUnavailable = unchecked((int)0x800706BA);

    [Theory]
    [InlineData(CallRejected)]
    [InlineData(RetryLater)]
    public void A_busy_answer_is_retried_until_the_call_goes_through(int busy)
    {
        int calls = 0;

        int result = ComRetry.Run(() => ++calls < 3 ? throw new TargetInvocationException(new COMException("busy", busy)) : calls,
            DateTime.UtcNow.AddSeconds(10));

        Assert.Equal(3, result);
    }

    [Fact]
    public void Busy_past_the_deadline_and_any_other_failure_are_thrown()
    {
        int calls = 0;
        Assert.Throws<COMException>(() => ComRetry.Run<int>(() => { calls++; throw new COMException("busy", CallRejected); },
            DateTime.UtcNow.AddMilliseconds(350)));
        Assert.InRange(calls, 2, 5);

        calls = 0;
        Assert.Throws<COMException>(() => ComRetry.Run<int>(() => { calls++; throw new COMException("gone", ServerUnavailable); },
            DateTime.UtcNow.AddSeconds(10)));
        Assert.Equal(1, calls);
    }

    [Theory]
    [InlineData(ServerUnavailable, true)]
    [InlineData(unchecked((int)0x80010108), true)]
    [InlineData(unchecked((int)0x800706BE), true)]
    [InlineData(CallRejected, false)]
    public void Server_gone_is_recognised_through_wrappers(int hresult, bool gone) =>
        Assert.Equal(gone, ComRetry.IsServerGone(new AggregateException(new TargetInvocationException(new COMException("x", hresult)))));
}
