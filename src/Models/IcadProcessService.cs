/*
 * Makes sure an iCAD process with a main window exists and brings it to the foreground. If no
 * process of the configured name is running, it starts the configured executable. EnsureRunning
 * checks the settings, then waits on the first matching process or starts a new one, and
 * WaitForMainWindow polls until the window handle appears.
 */
using IcadFileLauncher.Native;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace IcadFileLauncher.Models
{
    public class IcadProcessService
    {
        public void EnsureRunning(IcadSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            if (string.IsNullOrEmpty(settings.ProcessName))
                throw new InvalidOperationException("ProcessName 未設定");

            if (string.IsNullOrEmpty(settings.ExePath))
                throw new InvalidOperationException("ExePath 未設定");

            var proc = Process.GetProcessesByName(settings.ProcessName).FirstOrDefault();

            if (proc != null)
            {
                WaitForMainWindow(proc);
                return;
            }

            if (!File.Exists(settings.ExePath))
                throw new FileNotFoundException("iCAD実行ファイルが見つかりません。", settings.ExePath);

            Process p = Process.Start(settings.ExePath);

            if (p == null)
                throw new Exception("iCAD起動失敗");

            // This waits up to 40 s for the process to become idle, then up to about 40 s more for
            // the main window.
            p.WaitForInputIdle(40000);
            WaitForMainWindow(p);
        }

        private void WaitForMainWindow(Process proc)
        {
            // The loop makes forty polls one second apart. Refresh is needed because the Process
            // object caches MainWindowHandle.
            for (int i = 0; i < 40000; i += 1000)
            {
                proc.Refresh();

                if (proc.MainWindowHandle != IntPtr.Zero)
                    return;

                Thread.Sleep(1000);
            }

            throw new TimeoutException("iCADメインウィンドウ取得タイムアウト");
        }
        public void Activate(IcadSettings settings)
        {
            var proc = Process.GetProcessesByName(settings.ProcessName).FirstOrDefault();
            if (proc == null) return;

            Win32Api.SetForegroundWindow(proc.MainWindowHandle);
        }
    }
}
