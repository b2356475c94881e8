/*
 * Finds a visible top-level window by part of its title through user32 calls, restores it if
 * minimised and makes it the foreground window. ToFront wraps the search so that a missing user32
 * library or entry point ends the call with nothing done.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common.Helpers
{
    /// <summary> Вывод окна на передний план по его заголовку </summary>
    public static class BringToFront
    {
        /// <summary>
        /// Show-window command that restores a minimised window to its former size and position.
        /// </summary>
        private const int SwRestore = 9;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc enumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary> Первое видимое окно, в заголовке которого есть title, разворачивается и становится активным;
        /// где нет оконного API Windows (Mono на Linux), окно не находится </summary>
        public static void ToFront(string title)
        {
            try
            {
                ToFrontWindows(title);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }
        }

        private static void ToFrontWindows(string title)
        {
            var found = IntPtr.Zero;
            // EnumWindows calls the lambda for each top-level window; returning false stops it at
            // the first match.
            EnumWindows((hWnd, lParam) =>
            {
                // At most 511 title characters are read, so text past that point is never matched.
                var text = new StringBuilder(512);
                GetWindowText(hWnd, text, text.Capacity);
                // Hidden windows are skipped even when their title matches; an empty title matches
                // the first visible window.
                if (IsWindowVisible(hWnd) && text.ToString().Contains(title))
                {
                    found = hWnd;
                    return false;
                }

                return true;
            }, IntPtr.Zero);

            if (found == IntPtr.Zero)
                return;
            // A minimised window is restored first, so that activating it also shows it.
            if (IsIconic(found))
                ShowWindow(found, SwRestore);
            SetForegroundWindow(found);
        }
    }
}
