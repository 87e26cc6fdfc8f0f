using System.Reflection;
using System.Runtime.InteropServices;

namespace Privaria.Office.Windows;

/// <summary>
/// The COM failure codes the sessions act on. A call an application rejects because it is busy
/// (a modal dialog is up, or it is still starting) is tried again until the operation's deadline;
/// a call whose server has gone away faults the session.
/// </summary>
internal static class ComRetry
{
    // RPC_E_CALL_REJECTED and RPC_E_SERVERCALL_RETRYLATER: the application is busy.
    private const int CallRejected = unchecked((int)0x80010001);
    private const int RetryLater = unchecked((int)0x8001010A);

    // RPC_S_SERVER_UNAVAILABLE, RPC_E_DISCONNECTED and RPC_S_CALL_FAILED: the process is gone.
    private const int ServerUnavailable = unchecked((int)0x800706BA);
    private const int Disconnected = unchecked((int)0x80010108);
    private const int CallFailed = unchecked((int)0x800706BE);

    private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Runs the call, and while the application answers busy runs it again every 100 ms until
    /// the deadline (UTC); the last busy answer is thrown then.
    /// </summary>
    public static T Run<T>(Func<T> call, DateTime deadline)
    {
        while (true)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (IsBusy(e) && DateTime.UtcNow + Pause < deadline)
            {
                Thread.Sleep(Pause);
            }
        }
    }

    public static bool IsServerGone(Exception e) =>
        Unwrap(e) is InvalidComObjectException
        || Unwrap(e) is COMException { HResult: ServerUnavailable or Disconnected or CallFailed };

    /// <summary>
    /// The exception the COM call itself raised, out of the wrappers that late binding and tasks
    /// put around it.
    /// </summary>
    public static Exception Unwrap(Exception e)
    {
        while (true)
        {
            switch (e)
            {
                case TargetInvocationException { InnerException: { } inner }:
                    e = inner;
                    break;
                case AggregateException { InnerExceptions.Count: 1 } aggregate:
                    e = aggregate.InnerExceptions[0];
                    break;
                default:
                    return e;
            }
        }
    }

    private static bool IsBusy(Exception e) =>
        Unwrap(e) is COMException { HResult: CallRejected or RetryLater };
}
