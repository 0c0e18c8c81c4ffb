/*
 * Declares two user32 imports: one returns the foreground window's handle, the other copies a
 * window's title as Unicode into a caller's buffer of count characters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace KAPSApi
{
    static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
    }
}
