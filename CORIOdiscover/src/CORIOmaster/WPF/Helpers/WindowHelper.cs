/*
 * Imports the user32 GetWindowLong and SetWindowLong calls, with the GWL_STYLE index and the
 * WS_SYSMENU bit, so a window's style flags can be read and changed through its handle.
 */
using System.Runtime.InteropServices;

namespace CORIOmaster.WPF.Helpers
{
    public static class WindowHelper
    {
        public const int GWL_STYLE = -16;
        public const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(nint hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);
    }
}
