using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Live;
using Privaria.Office.Windows.Win32;

namespace Privaria.Office.Windows;

// One Office application the harness drives: WORD.EXE or EXCEL.EXE. Everything in
// here is shared; a subclass supplies only what differs between the two: how a
// document is opened, saved and closed, how the application quits, how its live
// state is captured, and how a stray startup window is found.
//
// Every call made on a live session is serialized through a single worker
// thread, with a deadline. That is not optional: an Office COM object is
// STA-affine and its calls keep answering RPC_E_CALL_REJECTED while a
// modal dialog is up. And dialogs do come up on their own, so DialogSweeper
// watches the process and answers those windows.
[SupportedOSPlatform("windows")]
public abstract partial class OfficeSession : IOfficeSession, IDisposable
{
    // How long finding the application's main window may take.
    private static readonly TimeSpan WindowTimeout = TimeSpan.FromSeconds(15);

    // How long, after a document is opened, to keep looking for the prompts that
    // only appear once the open has finished — see WaitOutOpeningPrompts.
    private static readonly TimeSpan OpeningPromptWindow = TimeSpan.FromSeconds(4);

    private readonly OfficeSessionOptions _options;

    private HashSet<int> _preexisting = new();
    private StaWorker? _worker;
    private DialogSweeper? _sweeper;
    private DateTime _deadline;
    private bool _running;
    private bool _openedByUs;
    private DateTime _openedAtUtc;

    protected OfficeSession(ExamApp app, OfficeInstallation installation, OfficeSessionOptions options)
    {
        App = app;
        OfficeVersion = installation.FileVersion;
        _options = options;
    }

    public ExamApp App { get; }

    // 0 until an application has been started.
    public int ProcessId { get; private set; }

    // True for an application this session started; false for one it attached to
    // and will leave running at Quit.
    public bool OwnsProcess { get; private set; }

    public string? OfficeVersion { get; private set; }

    public string? DocumentPath { get; private set; }

    public bool IsFaulted { get; private set; }

    // Worker-affine. The application starts with no document at all, and Document
    // is released as soon as it is gone.
    protected dynamic? Application { get; private set; }

    protected object? Document { get; private set; }

    /// <summary>
    /// The process image name and the COM DisplayAlerts constant to suppress —
    /// wdAlertsNone or xlDisplayAlertsNone.
    /// </summary>
    protected abstract string ProcessName { get; }
    protected abstract object AlertsOff { get; }

    /// <summary>
    /// The window of a dialog the application raised while starting, before any
    /// COM object is ready. Null when none was found.
    /// </summary>
    protected abstract long? StartupWindowHandle();

    /// <summary>
    /// Worker-affine, once per start, before any document is opened.
    /// </summary>
    protected abstract void Prepare(bool attachedToRunningInstance);

    protected abstract object OpenDocument(string path);

    protected abstract void SaveDocument(object document);

    protected abstract void CloseDocument(object document);

    /// <summary>
    /// The application's open documents, numbered from 1.
    /// </summary>
    protected abstract object OpenDocuments();

    protected abstract void QuitApplication();

    protected abstract long MainWindowHandle();

    /// <summary>
    /// The design-time state, app by app. Worker-affine; the parameter is the
    /// session's open document.
    /// </summary>
    protected abstract LiveSnapshot CollectLive(object document);

    // --- IOfficeSession -------------------------------------------------------

    internal void Start()
    {
        // Taken before anything is launched, so a pid in this set is treated as someone else's
        // instance and is never stopped or tracked.
        _preexisting = RunningProcessIds();
        ProcessId = 0;
        OwnsProcess = false;
        IsFaulted = false;

        _worker = new StaWorker($"{App} COM");
        // The sweeper starts before the COM object is created, because a startup dialog can block
        // Activator.CreateInstance itself.
        _sweeper = new DialogSweeper(App, _options.DialogRules, SweepTargets, _options.Log, _options.SweepInterval);
        _sweeper.Start();
        _running = true;

        try
        {
            Invoke("start", _options.StartTimeout, () =>
            {
                Type applicationType = Type.GetTypeFromProgID(OfficeInstallProbe.ProgIdFor(App), throwOnError: true)!;
                Application = Activator.CreateInstance(applicationType)
                    ?? throw new OfficeException($"Could not start {App}");

                // A dialog the application raised while starting belongs to the
                // instance this call has just reached, so its window tells us which
                // process we are now talking to.
                long? startupWindow = Call(StartupWindowHandle);
                // A startup dialog's window names its owner directly. Without one, a pid is
                // adopted only when exactly one new process of this name appeared since Start;
                // zero or several leave ProcessId at 0, and the sweeper keeps covering every new
                // process.
                int owner = startupWindow is > 0 ? NativeMethods.GetProcessId((nint)startupWindow.Value) : SingleNewProcess();
                if (owner != 0)
                    SetProcess(owner);

                // When no owner could be found, attachment is guessed from whether any process of
                // this name was already running before the start.
                Prepare(attachedToRunningInstance: owner != 0 ? !OwnsProcess : _preexisting.Count > 0);
                return 0;
            });

            Log($"{App} running: pid {ProcessId}{(OwnsProcess ? "" : " (attached, not owned)")}, version {OfficeVersion}");
        }
        catch (Exception e)
        {
            // A dialog raised during startup is swept by PID — which needs the PID.
            if (ProcessId == 0)
            {
                // The start may have failed behind a dialog; pinning the pid now lets the tracker
                // stop an owned process before the session is abandoned.
                int owner = SingleNewProcess();
                if (owner != 0)
                    SetProcess(owner);
            }

            Log($"{App} failed to start: {e.Message}");

            if (OwnsProcess && ProcessId != 0)
                _options.Tracker.Stop(ProcessId);

            // Passing quit: false skips WaitForExitOrStop, because no COM quit was sent and there
            // is nothing to wait for.
            Abandon(quit: false);
            throw;
        }
    }

    public void Open(string path)
    {
        string fullPath = Path.GetFullPath(path);
        if (!File.Exists(fullPath))
            throw new FileNotFoundException("Document not found", fullPath);

        Invoke("open", _options.OpenTimeout, () =>
        {
            if (DocumentIsOpen())
                throw new InvalidOperationException("A document is already open in this session; close it first");

            // With alerts off, so the open itself raises no prompt.
            Document = WithAlertsOff(() => OpenDocument(fullPath));
            return 0;
        });

        DocumentPath = fullPath;
        _openedByUs = true;
        _openedAtUtc = DateTime.UtcNow;
        RefreshProcessId();
    }

    public bool TryAttach(string path)
    {
        string fullPath = Path.GetFullPath(path);

        bool found = Invoke("find open document", _options.CloseTimeout, () =>
        {
            dynamic documents = Call(OpenDocuments);
            int count = Call<int>(() => (int)documents.Count);
            for (int i = 1; i <= count; i++)
            {
                int index = i;

                // Each open document comes back as its own proxy; the ones that
                // don't match are released.
                object document = Call<object>(() => documents.Item(index));
                // FullName is compared case-insensitively with the absolute path, matching Windows
                // path rules.
                if (string.Equals(Call<string>(() => (string)((dynamic)document).FullName), fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    // The matching proxy is kept as Document and not released; `documents` itself
                    // is not released here.
                    Document = document;
                    return true;
                }

                Marshal.ReleaseComObject(document);
            }

            return false;
        });

        if (found)
        {
            DocumentPath = fullPath;
            // An attached document is not ours, so QuitOnWorker leaves it open in an instance we
            // do not own.
            _openedByUs = false;
            RefreshProcessId();
        }

        return found;
    }

    public bool Save()
    {
        WaitOutOpeningPrompts();

        return Invoke("save", _options.SaveTimeout, () =>
        {
            if (!DocumentIsOpen())
                return false;

            WithAlertsOff(() =>
            {
                SaveDocument(Document!);
                return 0;
            });

            return true;
        });
    }

    public IReadOnlyList<string> GetSavedPaths()
    {
        return Invoke("list saved documents", _options.CloseTimeout, () =>
        {
            var paths = new List<string>();

            // The session's own document first, then every document the
            // application has open.
            if (DocumentIsOpen())
                Record(Document!);

            // Each item is a proxy built the moment it is read; use it and let it go
            // in one step, so the proxies never pile up.
            dynamic documents = Call(OpenDocuments);
            int count = Call<int>(() => (int)documents.Count);
            for (int i = 1; i <= count; i++)
            {
                int index = i;
                object document = Call<object>(() => documents.Item(index));
                // Release comes in finally, so a throwing Record still frees the proxy.
                try { Record(document); }
                finally { Marshal.ReleaseComObject(document); }
            }

            Marshal.ReleaseComObject((object)documents);
            return paths;

            void Record(object item)
            {
                dynamic document = item;

                // A document that never reached disk has an empty Path; there is
                // nothing of it to copy.
                if (string.IsNullOrEmpty(Call<string>(() => (string)document.Path)))
                    return;

                string fullName = Call<string>(() => (string)document.FullName);
                // The session's own document is recorded first and shows up again in the loop;
                // this case-insensitive check keeps it to one entry.
                if (!paths.Any(p => string.Equals(p, fullName, StringComparison.OrdinalIgnoreCase)))
                    paths.Add(fullName);
            }
        });
    }

    public IReadOnlyList<string> CopySavedFiles(string directory)
    {
        Directory.CreateDirectory(directory);

        var copies = new List<string>();
        foreach (string path in GetSavedPaths())
        {
            // Earlier copies are passed in so that two documents sharing a file name in different
            // folders get distinct destinations.
            string destination = OpenFileCopy.UniqueDestination(directory, Path.GetFileName(path), copies);
            OpenFileCopy.Copy(path, destination);
            copies.Add(destination);
        }

        return copies;
    }

    public void CloseWithoutSaving()
    {
        WaitOutOpeningPrompts();

        Invoke("close", _options.CloseTimeout, () =>
        {
            if (DocumentIsOpen())
                WithAlertsOff(() => { CloseDocument(Document!); return 0; });

            ReleaseDocument();
            return 0;
        });
    }

    public void Quit()
    {
        if (!_running)
            return;

        if (!IsFaulted)
        {
            WaitOutOpeningPrompts();
            try
            {
                Invoke("quit", _options.QuitTimeout, () =>
                {
                    QuitOnWorker();
                    return 0;
                });
            }
            catch (OfficeException e)
            {
                Log($"{App} quit failed: {e.Message}");
            }
        }

        Abandon(quit: true);
    }

    public void Restart(string startFile, IReadOnlyList<FileCopy>? resources = null)
    {
        string documentPath = DocumentPath
            ?? throw new InvalidOperationException("Open a document before restarting it");

        if (!File.Exists(startFile))
            throw new FileNotFoundException("Start file not found", startFile);

        // A faulted, stopped or dead instance cannot close the document, so it is replaced;
        // otherwise closing alone frees the file for the overwrite below.
        if (IsFaulted || !_running || !ProcessIsAlive())
        {
            Quit();
            Start();
        }
        else
        {
            CloseWithoutSaving();
        }

        // The overwrite must follow the close, because the application keeps the open document's
        // file locked.
        File.Copy(startFile, documentPath, overwrite: true);

        foreach (FileCopy resource in resources ?? Array.Empty<FileCopy>())
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(resource.Destination))!);
            File.Copy(resource.Source, resource.Destination, overwrite: true);
        }

        Open(documentPath);
    }

    public nint GetMainWindowHandle()
    {
        // GetMainWindowHandle goes through Invoke, so it throws on a faulted session.
        return (nint)Invoke("find window", WindowTimeout, () => Call(MainWindowHandle));
    }

    public LayoutResult ApplyLayout(LayoutOptions options, bool activate = true)
    {
        return WindowLayout.Apply(GetMainWindowHandle(), options, activate);
    }

    public LiveSnapshot CaptureLiveSnapshot()
    {
        return Invoke("capture live state", _options.LiveTimeout, () =>
        {
            if (!DocumentIsOpen())
                throw new InvalidOperationException("No document is open");

            return Call(() => CollectLive(Document!));
        });
    }

    // --- disposal -------------------------------------------------------------

    public void Dispose()
    {
        try
        {
            // Quit returns at once when not running, so a second Dispose does nothing.
            Quit();
        }
        catch (Exception e)
        {
            Log($"{App} dispose failed: {e.Message}");
        }
        GC.SuppressFinalize(this);
    }

    // --- helpers --------------------------------------------------------------

    // These run on the worker thread, routed through the deadline-bounded COM
    // retry: a busy answer waits, up to the current operation's deadline.
    protected T Call<T>(Func<T> call) => ComRetry.Run(call, _deadline);
    protected void Do(Action call) => ComRetry.Run(() => { call(); return true; }, _deadline);

    protected void Log(string message) => _options.Log?.Invoke(message);

    // Prompts that only appear once an open has finished: wait until the open is
    // OpeningPromptWindow old, then keep sweeping while the sweeper still finds
    // something, for at most another OpeningPromptWindow.
    private void WaitOutOpeningPrompts()
    {
        // For example, a save 1 s after the open sleeps 3 s, then sweeps every 500 ms while
        // prompts keep turning up, for at most 4 s more. A session that never opened a document
        // has a default _openedAtUtc, so it returns at once.
        TimeSpan remaining = _openedAtUtc + OpeningPromptWindow - DateTime.UtcNow;
        if (remaining <= TimeSpan.Zero || _sweeper == null)
            return;

        Thread.Sleep(remaining);
        DateTime until = DateTime.UtcNow + OpeningPromptWindow;
        while (_sweeper.Sweep() > 0 && DateTime.UtcNow < until)
            Thread.Sleep(500);
    }

    // Turns the application's alerts off for the duration of `work`. Nested calls
    // save and put back whatever they found, so the innermost restores first.
    private T WithAlertsOff<T>(Func<T> work)
    {
        // Runs on the worker inside an Invoke, so every DisplayAlerts read and write shares the
        // current operation's deadline.
        object previous = Call<object>(() => ((dynamic)Application!).DisplayAlerts);
        Do(() => ((dynamic)Application!).DisplayAlerts = AlertsOff);
        try { return work(); }
        finally
        {
            // A failed restore is only logged, so it cannot hide the exception thrown by work.
            try { Do(() => ((dynamic)Application!).DisplayAlerts = previous); }
            catch (Exception e) { Log("could not restore DisplayAlerts: " + e.Message); }
        }
    }

    private T Invoke<T>(string operation, TimeSpan timeout, Func<T> work)
    {
        if (IsFaulted)
            throw new OfficeException($"The {App} session is faulted; restart it");

        StaWorker worker = _worker
            ?? throw new InvalidOperationException($"The {App} session is not running");

        try
        {
            return worker.Invoke(operation, timeout, () =>
            {
                // The deadline is set on the worker at the moment the work begins, so time spent
                // queued behind an earlier call is not charged to the COM retries.
                _deadline = DateTime.UtcNow + timeout;
                return work();
            });
        }
        catch (OfficeTimeoutException)
        {
            // A timeout faults the session for good; every later Invoke throws until Restart runs
            // Quit and then Start.
            Fault($"'{operation}' timed out after {timeout.TotalSeconds:0} s");
            throw;
        }
        catch (Exception e) when (ComRetry.IsServerGone(e))
        {
            Fault($"Office went away during '{operation}'");
            throw new OfficeException($"{App} closed unexpectedly during '{operation}'", e);
        }
        catch (Exception e) when (e is not OfficeException and not InvalidOperationException and not NotSupportedException and not IOException)
        {
            throw new OfficeException($"{App} failed to {operation}: {ComRetry.Unwrap(e).Message}", e);
        }
    }

    // One failed operation taints the session permanently: the instance the
    // worker is committed to is unreachable or wedged. The sweeper is not stopped,
    // because the failing call may in fact be sitting behind a prompt: the only way
    // to unblock it is for the prompt to get an answer.
    private void Fault(string reason)
    {
        IsFaulted = true;
        Log($"{App} session faulted: {reason}");

        // If we own the process, kill it from here: the worker thread is blocked
        // inside the COM call, so it cannot. On an attached instance we do nothing.
        if (OwnsProcess && ProcessId != 0)
        {
            // This runs on the calling thread while the worker may still be stuck inside the COM
            // call; killing the process is what makes that call return.
            bool stopped = _options.Tracker.Stop(ProcessId);
            Log(stopped ? $"stopped {ProcessName} pid {ProcessId}" : $"{ProcessName} pid {ProcessId} was already gone");
        }

        // ReleaseAll is posted, not run, because COM proxies have to be released on the thread of
        // their apartment.
        _worker?.Post(ReleaseAll);
    }

    private void Abandon(bool quit)
    {
        // Only a process we started and quit is waited for; an attached instance is left running
        // and is never stopped.
        if (quit && OwnsProcess && ProcessId != 0)
            WaitForExitOrStop();

        _sweeper?.Dispose();
        _sweeper = null;

        StaWorker? worker = _worker;
        if (worker != null)
        {
            // Release everything on the thread the apartment belongs to before the
            // thread is stopped.
            worker.Post(ReleaseAll);
            worker.Dispose();
        }
        _worker = null;

        _running = false;
        Document = null;
        Application = null;
    }

    // A process we started should exit on its own after the application's quit.
    // Wait for that, stop it if it does not, then untrack it.
    private void WaitForExitOrStop()
    {
        try
        {
            using var process = Process.GetProcessById(ProcessId);
            if (!process.WaitForExit(_options.QuitTimeout))
            {
                Log($"{ProcessName} pid {ProcessId} still running {_options.QuitTimeout.TotalSeconds:0} s after quit; stopping it");
                _options.Tracker.Stop(ProcessId);
            }
        }
        catch (ArgumentException) { /* process already exited */ }

        _options.Tracker.Untrack(ProcessId);
    }

    // Worker thread.
    private void QuitOnWorker()
    {
        // In an instance we only attached to, close the document we opened and
        // leave the rest running.
        if (!OwnsProcess && _openedByUs && DocumentIsOpen())
            WithAlertsOff(() => { CloseDocument(Document!); return 0; });

        ReleaseDocument();
        // Wrappers are collected before the quit so that no stray proxy keeps the application
        // alive afterwards.
        CollectWrappers();

        if (OwnsProcess)
        {
            // First, so no prompt can interrupt the shutdown.
            Do(() => ((dynamic)Application!).DisplayAlerts = AlertsOff);
            QuitApplication();
        }

        ReleaseAll();
    }

    // Worker thread: release the document before the application it pins, then
    // collect any wrapper still outstanding, so a later application on this worker
    // starts from an empty apartment.
    private void ReleaseAll()
    {
        ReleaseDocument();
        if (Application is not null)
        {
            TryFinalRelease(Application);
            Application = null;
        }

        CollectWrappers();
    }

    private void ReleaseDocument()
    {
        if (Document is not null)
        {
            TryFinalRelease(Document);
            Document = null;
        }
    }

    // A proxy whose server is already gone raises once more on release; there is
    // nothing left to release then.
    private static void TryFinalRelease(object comObject)
    {
        try
        {
            if (Marshal.IsComObject(comObject))
                Marshal.FinalReleaseComObject(comObject);
        }
        catch (Exception e) when (e is InvalidComObjectException or COMException)
        {
        }
    }

    // GC.Collect twice with a finalizer pass after each: the first collection queues
    // the dead proxies onto the finalizer thread and the second reclaims what that
    // thread produced.
    private static void CollectWrappers()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Marshal.CleanupUnusedObjectsInCurrentContext();
    }

    // The main window may belong to a different process than the one found at
    // start. Best effort — the PID only matters for which prompts we sweep.
    private void RefreshProcessId()
    {
        int owner = NativeMethods.GetProcessId(GetMainWindowHandle());
        // A 0 owner means the window was not found; the current pid is kept.
        if (owner != 0 && owner != ProcessId)
        {
            // The old pid stops being tracked so the tracker never stops a process that is no
            // longer the instance.
            if (ProcessId != 0 && OwnsProcess)
                _options.Tracker.Untrack(ProcessId);

            SetProcess(owner);
            Log($"{App} window belongs to pid {owner}");
        }
    }

    private void SetProcess(int pid)
    {
        ProcessId = pid;
        // Ownership is decided per pid against the pre-start set, so adopting a pid that predates
        // the start makes the session non-owning.
        OwnsProcess = !_preexisting.Contains(pid);

        if (OwnsProcess)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                _options.Tracker.Track(process);
            }
            catch (ArgumentException) { /* exited already */ }
        }
    }

    private bool ProcessIsAlive()
    {
        // Pid 0 means the owner was never pinned down (GetProcessById(0) is the idle process);
        // the COM calls that follow find out whether the application still answers.
        if (ProcessId == 0)
            return true;

        try
        {
            using var process = Process.GetProcessById(ProcessId);
            return !process.HasExited;
        }
        catch (ArgumentException) { return false; }
    }

    // The processes whose prompts are swept: the instance, once it is known; until
    // then every process of this name that was not running before the start.
    private IReadOnlyCollection<int> SweepTargets()
    {
        // Until the pid is known, prompts are swept in every process of this name that started
        // after Start took its snapshot.
        if (ProcessId == 0)
            return [.. RunningProcessIds().Except(_preexisting)];

        return [ProcessId];
    }

    private int SingleNewProcess()
    {
        List<int> added = [.. RunningProcessIds().Except(_preexisting)];
        // Zero means unknown: either no new process started or several did, so none can be picked
        // with certainty.
        return added.Count == 1 ? added[0] : 0;
    }

    private HashSet<int> RunningProcessIds()
    {
        // Process objects hold handles; they are disposed once their Ids are read.
        Process[] processes = Process.GetProcessesByName(ProcessName);
        try
        {
            return processes.Select(p => p.Id).ToHashSet();
        }
        finally
        {
            foreach (Process process in processes)
                process.Dispose();
        }
    }
}
