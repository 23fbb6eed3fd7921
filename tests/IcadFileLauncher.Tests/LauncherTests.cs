/*
 * Tests three parts of the launcher: turning a .lnk file into its target path, the argument checks
 * in IcadProcessService.EnsureRunning, and how Logger trims launcher.log. The shortcut test writes
 * a minimal shortcut to the temp folder, so WshShell parses real bytes.
 */
using IcadFileLauncher.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace IcadFileLauncher.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Program.ResolveShortcut is not public, so it is looked up by name through reflection;
        /// renaming it breaks this test at run time, not at compile time.
        /// </summary>
        private static string ResolveShortcut(string path) =>
            (string)typeof(IcadLauncher).Assembly.GetType("IcadFileLauncher.Program")
                .GetMethod("ResolveShortcut", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { path });

        [Fact]
        public void ShortcutGivesItsTargetAndOtherPathsStayAsTheyAre()
        {
            // Header with HasLinkTargetIDList | HasLinkInfo, a 4-byte ID list, then a LinkInfo with
            // the 0x1C-byte header and its ANSI strings in Shift_JIS.
            var lnk = new byte[76 + 2 + 4 + 0x1C];
            lnk[0] = 0x4C;
            lnk[20] = 0x3;
            // The ID list size of 4 makes ReadTarget skip 2 + 4 bytes, so the LinkInfo block
            // starts at 82.
            lnk[76] = 4;
            int info = 78 + 4;
            // A header size of 0x1C is below 0x24, so ReadTarget reads the ANSI offsets at +16 and
            // +24.
            lnk[info + 4] = 0x1C;
            lnk[info + 16] = 0x1C;
            byte[] basePath = Encoding.GetEncoding("shift_jis").GetBytes("/data/図面/");
            // The suffix starts after the 0x1C header, the base path and the base path's NUL byte.
            lnk[info + 24] = (byte)(0x1C + basePath.Length + 1);
            lnk = lnk.Concat(basePath).Concat(new byte[] { 0 }).Concat(Encoding.ASCII.GetBytes("part.icd\0")).ToArray();
            string lnkPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".LNK");
            File.WriteAllBytes(lnkPath, lnk);

            Assert.Equal("/data/図面/part.icd", ResolveShortcut(lnkPath));
            // A path that is not a shortcut comes back unchanged.
            Assert.Equal("/data/part.icd", ResolveShortcut("/data/part.icd"));
        }

        [Fact]
        public void EnsureRunningRejectsIncompleteSettingsAndAMissingExe()
        {
            var service = new IcadProcessService();

            Assert.Throws<ArgumentNullException>(() => service.EnsureRunning(null));
            // Each of these two settings objects lacks either ProcessName or ExePath.
            Assert.Throws<InvalidOperationException>(() => service.EnsureRunning(new IcadSettings { ExePath = "/bin/true" }));
            Assert.Throws<InvalidOperationException>(() => service.EnsureRunning(new IcadSettings { ProcessName = "icad" }));
            // A random process name matches no running process, so the check reaches the missing
            // exe.
            Assert.Throws<FileNotFoundException>(() => service.EnsureRunning(
                new IcadSettings { ProcessName = Guid.NewGuid().ToString(), ExePath = "/no/such/icad" }));
        }

        [Fact]
        public void LogKeepsTheNewest1000Lines()
        {
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher.log");
            // The log starts with exactly 1000 lines, so one more write must drop old0.
            File.WriteAllLines(logPath, Enumerable.Range(0, 1000).Select(i => "old" + i));

            new Logger().Write("newest");

            string[] lines = File.ReadAllLines(logPath);
            Assert.Equal(1000, lines.Length);
            Assert.Equal("old1", lines[0]);
            // The new line carries a prefix before its message, so only its ending is checked.
            Assert.EndsWith(" newest", lines[999]);
        }
    }
}
