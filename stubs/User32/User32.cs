// Stand-in for Valnevia.Win32.User32, the wrapper of the Windows window functions (user32.dll):
// here no process has windows, so enumerations find none, a handle has no text and no size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Valnevia.Win32
{
    public static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        /// <summary>The top-level windows of a process's threads: none here.</summary>
        public static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int processId)
        {
            var handles = new List<IntPtr>();
            foreach (System.Diagnostics.ProcessThread thread in System.Diagnostics.Process.GetProcessById(processId).Threads)
                EnumThreadWindows(thread.Id, (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);
            return handles;
        }

        /// <summary>Calls back for each top-level window of a thread (none here); true when the enumeration ran to its end.</summary>
        public static bool EnumThreadWindows(int threadId, EnumThreadDelegate callback, IntPtr lParam)
        {
            return true;
        }

        /// <summary>The window's rectangle; false for a handle that is no window (every handle here).</summary>
        public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            rect = new RECT();
            return false;
        }

        /// <summary>The window's title; empty for a handle that is no window.</summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            return string.Empty;
        }

        /// <summary>A control of a dialog window; IntPtr.Zero when there is none.</summary>
        public static IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem)
        {
            return IntPtr.Zero;
        }
    }
}
