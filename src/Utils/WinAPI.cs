using System;
using System.Runtime.InteropServices;

namespace checker_wps_addin.Utils
{
    /// <summary>
    /// A window's rectangle in screen coordinates, as user32 fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
    }
}
