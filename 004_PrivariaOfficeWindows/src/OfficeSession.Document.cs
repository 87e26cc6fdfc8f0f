using System.Runtime.InteropServices;

namespace Privaria.Office.Windows;

public abstract partial class OfficeSession
{
    // Worker thread. Whether the session's document is still open: the candidate may have closed
    // it by hand, and then every call on the proxy fails. A dead proxy is released at once, as
    // Document promises; a server that is gone is left for Invoke to fault the session on.
    private bool DocumentIsOpen()
    {
        if (Document is null)
            return false;

        try
        {
            Call<object>(() => ((dynamic)Document).FullName);
            return true;
        }
        catch (Exception e) when (ComRetry.Unwrap(e) is COMException && !ComRetry.IsServerGone(e))
        {
            ReleaseDocument();
            return false;
        }
    }
}
