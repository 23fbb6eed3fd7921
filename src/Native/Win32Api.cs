/*
 * Declares the user32 calls used to bring iCAD to the front and to find and click dialog buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IcadFileLauncher.Native
{
    public static class Win32Api
    {
        // ウィンドウを最前面に
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        // ウィンドウ検索
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        // BM_CLICK
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The constant is declared as uint, so calls passing BM_CLICK bind to the uint SendMessage
        /// overload below.
        /// </summary>
        public const uint BM_CLICK = 0x00F5;

        // 補助機能たち
        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Unicode marshalling lets Japanese window titles be read and compared with the keyword.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Callbacks return true to continue enumeration and false to stop it.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// EnumChildWindows also visits nested descendants, not only direct children.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
