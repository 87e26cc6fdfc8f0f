/*
 * Collects visible text from a window's accessibility tree. Read runs ReadTree on a thread-pool
 * task and returns an empty list if it takes longer than two seconds. ReadTree asks oleacc for the
 * client-area IAccessible and walks the tree breadth-first through a queue, capped at 300 nodes
 * and depth 8. Each node's name and value, and each simple child's name, go through Add, which
 * trims them, drops empty strings and duplicates, and swallows per-read failures, so the list
 * keeps first-seen order.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Privaria.Office.Windows.Win32;

/// <summary>Читает текст видимого окна через MSAA.</summary>
[SupportedOSPlatform("windows")]
internal static class AccessibleText
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(2);

    // OBJID_CLIENT — объект клиентской области окна.
    private const uint ObjectIdClient = 0xFFFFFFFC;
    private const int ChildIdSelf = 0;
    private const int MaxNodes = 300;
    private const int MaxDepth = 8;

    /// <summary>
    /// Not readonly because AccessibleObjectFromWindow takes it by ref; it holds the same GUID as
    /// the IAccessible declaration below.
    /// </summary>
    private static Guid _accessibleId = new("618736E0-3C3D-11CF-810C-00AA00389B71");

    /// <summary>
    /// Members map to vtable slots after IDispatch in declaration order, so they must keep this
    /// order; the child argument is a child ID where 0 means the object itself.
    /// </summary>
    [ComImport]
    [Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    private interface IAccessible
    {
        object? AccParent
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        int AccChildCount { get; }

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object? GetAccChild(object child);

        string GetAccName(object child);

        string GetAccValue(object child);
    }

    [DllImport("oleacc.dll")]
    private static extern int AccessibleObjectFromWindow(
        nint hWnd,
        uint objectId,
        ref Guid interfaceId,
        [MarshalAs(UnmanagedType.Interface)] out object accessible);

    [DllImport("oleacc.dll")]
    private static extern int AccessibleChildren(
        IAccessible container,
        int start,
        int count,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] object[] children,
        out int obtained);

    public static IReadOnlyList<string> Read(nint hWnd)
    {
        // On timeout the task is not cancelled; it finishes in the background and its result is
        // discarded.
        var task = Task.Run(() => ReadTree(hWnd));
        // Если COM-вызов удерживает нативный поток, UI-поток не блокируется навечно.
        return task.Wait(Timeout) ? task.Result : [];
    }

    private static List<string> ReadTree(nint hWnd)
    {
        var texts = new List<string>();
        try
        {
            if (AccessibleObjectFromWindow(hWnd, ObjectIdClient, ref _accessibleId, out var root) != 0 ||
                root is not IAccessible accessibleRoot)
            {
                return texts;
            }
            var pending = new Queue<(IAccessible node, int depth)>([(accessibleRoot, 0)]);
            // visited counts dequeued nodes, so at most 300 nodes are read even if the queue still
            // holds more.
            for (var visited = 0; pending.Count > 0 && visited < MaxNodes; visited++)
            {
                var (node, depth) = pending.Dequeue();
                Add(texts, () => node.GetAccName(ChildIdSelf));
                Add(texts, () => node.GetAccValue(ChildIdSelf));

                var childCount = node.AccChildCount;
                // Nodes at depth 8 are still read, but their children are never queued.
                if (childCount <= 0 || depth >= MaxDepth)
                {
                    continue;
                }
                var children = new object[childCount];
                var result = AccessibleChildren(node, 0, childCount, children, out var obtained);
                if (result < 0)
                {
                    continue;
                }
                // obtained can be smaller than the array, so only filled slots are examined; int
                // entries are simple elements with no object of their own, read by ID through the
                // parent.
                foreach (var child in children.Take(obtained))
                {
                    if (child is IAccessible accessibleChild)
                    {
                        pending.Enqueue((accessibleChild, depth + 1));
                    }
                    else if (child is int childId)
                    {
                        Add(texts, () => node.GetAccName(childId));
                    }
                }
            }
        }
        catch (Exception ex) when (ex is COMException or InvalidCastException or InvalidComObjectException) { }
        // A COM failure mid-walk ends it early, but the texts gathered so far are still returned.
        return texts;
    }

    private static void Add(List<string> texts, Func<string> read)
    {
        try
        {
            var text = read()?.Trim();
            // Contains is a linear scan; a repeated text is dropped and the first occurrence keeps
            // its place.
            if (!string.IsNullOrEmpty(text) && !texts.Contains(text))
            {
                texts.Add(text);
            }
        }
        catch (Exception ex) when (ex is COMException or NotImplementedException or ArgumentException) { }
    }
}
