using System.Runtime.InteropServices;

namespace Privaria.Office.Windows;

public abstract partial class OfficeSession
{
    // Worker thread. Whether the session's document is still open: the candidate may have closed
    // it by hand, and then every call on its proxy fails. A dead proxy is released at once, as
    // Document promises.
    private bool DocumentIsOpen()
    {
        if (Document is null)
            return false;

        try
        {
            Call<object>(() => ((dynamic)Document).FullName);
            return true;
        }
        catch (Exception e) when (ComRetry.Unwrap(e) is COMException or InvalidComObjectException)
        {
            // A closed document answers much as a vanished application does, so the application
            // is asked as well; if it fails too, that failure reaches Invoke, which faults the
            // session.
            Call<object>(() => Application!.Name);
            ReleaseDocument();
            return false;
        }
    }
}
