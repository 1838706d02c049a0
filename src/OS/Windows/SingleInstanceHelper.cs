using System.Runtime.InteropServices;

namespace ZenriVel.OS.Windows;

public static class SingleInstanceHelper
{
    private const int SW_RESTORE = 9;

    /// <summary>
    /// Brings the window to the front, restoring it first when it is minimized.
    /// </summary>
    public static void Activate(IntPtr hWnd)
    {
        if (IsIconic(hWnd))
        {
            ShowWindow(hWnd, SW_RESTORE);
        }
        SetForegroundWindow(hWnd);
    }

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
}
