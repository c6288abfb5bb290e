/*
 * Clears the Windows clipboard through user32: ClearClipboard opens it for the given window
 * handle, empties it and closes it again, returning false when opening or emptying fails.
 */
using System;
using System.Runtime.InteropServices;

namespace System.Runtime.InteropServices.APIs
{
    public class APIsClipboard
    {
        [DllImport("user32.dll")]
        protected static extern bool EmptyClipboard();

        [DllImport("user32.dll")]
        protected static extern bool OpenClipboard(IntPtr hWnd);

        [DllImport("user32.dll")]
        protected static extern bool CloseClipboard();

        public static bool ClearClipboard(IntPtr hWnd)
        {
            if (!OpenClipboard(hWnd))
                return false;
            bool success = EmptyClipboard();
            // Closed even when emptying failed, so the clipboard isn't left open.
            CloseClipboard();
            return success;
        }
    }
}
