/*
 * Finds and clicks the OK button of a dialog by scanning window titles. FindOkButton walks the
 * top-level windows, and for a window whose title contains the keyword it searches the child
 * controls for a Button whose text is exactly OK. WaitAndPushOkButton repeats that search until a
 * deadline, while PushOkButton tries once. The click is sent as BM_CLICK through SendMessage.
 */
using IcadFileLauncher.Native;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static IcadFileLauncher.Native.Win32Api;

namespace IcadFileLauncher.Models
{
    public class DialogAutomationService
    {
        public bool WaitAndPushOkButton(string keyword, int timeoutMs)
        {
            // キーワードを含むウィンドウが現れるまで待開始
            Stopwatch sw = Stopwatch.StartNew();
            // The loop polls every 200 ms, so a 5000 ms timeout gives about 25 attempts. On
            // timeout it shows a modal message box, which holds up the caller until dismissed, and
            // then returns false.
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                IntPtr hBtn = FindOkButton(keyword);

                if (hBtn != IntPtr.Zero)
                {
                    // ボタン押下（BM_CLICK = 0x00F5）
                    SendMessage(hBtn, Win32Api.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                    return true;
                }

                Thread.Sleep(200);
            }

            MessageBox.Show("OKボタンが見つかりませんでした（タイムアウト）");
            return false;
        }

        public bool PushOkButton(string keyword)
        {
            // 全ウィンドウ列挙
            Win32Api.EnumWindows((hWnd, lParam) =>
            {
                StringBuilder title = new StringBuilder(256);
                Win32Api.GetWindowText(hWnd, title, title.Capacity);
                return true;
            }, IntPtr.Zero);

            IntPtr hBtn = FindOkButton(keyword);
            if (hBtn != IntPtr.Zero)
            {
                SendMessage(hBtn, Win32Api.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                return true;            }
            return false;            
        }

        private IntPtr FindOkButton(string keyword)
        {
            IntPtr foundOkButton = IntPtr.Zero;
            // 全ウィンドウ列挙
            Win32Api.EnumWindows((hWnd, lParam) =>
            {
                // The keyword match is ordinal and case-sensitive, and titles are read into
                // 256-character buffers, so only the first 255 characters are searched.
                StringBuilder title = new StringBuilder(256);
                Win32Api.GetWindowText(hWnd, title, title.Capacity);

                // キーワードを含むウィンドウを見つける
                if (!string.IsNullOrEmpty(title.ToString()) && title.ToString().Contains(keyword))
                {
                    // 見つけたウィンドウ内の子ウィンドウ（コントロール）を列挙
                    Win32Api.EnumChildWindows(hWnd, (childHwnd, _) =>
                    {
                        StringBuilder className = new StringBuilder(256);
                        Win32Api.GetClassName(childHwnd, className, className.Capacity);

                        if (className.ToString() == "Button")
                        {
                            StringBuilder buttonText = new StringBuilder(256);
                            Win32Api.GetWindowText(childHwnd, buttonText, buttonText.Capacity);

                            // This is an exact match, so a caption such as &OK or a translated
                            // label is not found.
                            if (buttonText.ToString() == "OK")
                            {
                                foundOkButton = childHwnd;
                                // Returning false stops EnumChildWindows. The outer callback then
                                // sees foundOkButton set and stops EnumWindows too, so the first
                                // match wins.
                                return false; // 見つかったら終了
                            }
                        }
                        return true;
                    }, IntPtr.Zero);

                    if (foundOkButton != IntPtr.Zero)
                    {
                        return false; // ウィンドウ列挙終了
                    }
                }

                return true;
            }, IntPtr.Zero);

            return foundOkButton;


        }
    }
}
