/*
 * Tests how IniService loads the ini file beside the assembly, and how SeihinUpdater rewrites the
 * folder list USER/ETC/3Dseihin.txt under SXNET_DIR. Both files are read and written in Shift_JIS.
 * xUnit builds a new instance for each test, so the constructor gives every test its own temp CAD
 * folder and points SXNET_DIR at it. The tests expect Update to return true when the list file
 * changes and false when it is left alone. AppendMode 0 replaces the list with the matched
 * AddPaths, and 1 moves them to the top.
 */
using IcadFileLauncher.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// The tests share launcher.log, the ini beside the assembly and SXNET_DIR.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IcadFileLauncher.Tests
{
    public class SettingsAndFolderListTests
    {
        private static readonly Encoding Sjis = Encoding.GetEncoding("shift_jis");
        private static readonly string IniPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IcadFileLauncher.ini");
        private readonly string _seihinPath;

        public SettingsAndFolderListTests()
        {
            string cadDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(cadDir, "USER", "ETC"));
            // This variable is process-wide, which is one reason parallel runs are disabled.
            Environment.SetEnvironmentVariable("SXNET_DIR", cadDir);
            _seihinPath = Path.Combine(cadDir, "USER", "ETC", "3Dseihin.txt");
        }

        private void WriteSeihin(params string[] lines) => File.WriteAllLines(_seihinPath, lines, Sjis);

        private string[] ReadSeihin() => File.ReadAllLines(_seihinPath, Sjis);

        private static SeihinRule Rule(string target, string pattern, string addPath) =>
            new SeihinRule { Target = target, Pattern = pattern, AddPath = addPath };

        [Fact]
        public void SettingsFromTheIniDriveTheFolderListUpdate()
        {
            // Each test that needs the shared ini file overwrites it in full.
            File.WriteAllLines(IniPath, new[]
            {
                "ProcessName=icad", "ExePath=/opt/cad/icad", "AppendMode=1",
                "[Rule1]", "Target=Directory", "Pattern=models", "AddPath=製品\\models",
            }, Sjis);
            WriteSeihin("共通");

            var settings = new IniService().Load();

            Assert.True(new SeihinUpdater().Update("/data/models/part.icd", settings.Rules, settings.AppendMode));
            // With AppendMode=1 the matched path goes above the existing line, which is kept.
            Assert.Equal(new[] { "製品\\models", "共通" }, ReadSeihin());
        }

        [Fact]
        public void IniSkipsCommentsAndRuleKeysOutsideRuleSectionsAndKeepsAnUnparsedAppendMode()
        {
            // The comment line, the blank line and the Pattern key before any section are skipped.
            // ExePath is still read inside [Other], but AddPath there is ignored.
            File.WriteAllLines(IniPath, new[]
            {
                "; comment", "Pattern=outside", "", "ProcessName=icad", "AppendMode=x",
                "[Rule1]", "Target=FileName", "Pattern=A", "AddPath=a",
                "[Other]", "ExePath=C:\\cad.exe", "AddPath=ignored",
                "[Rule2]", "  ; Pattern=commented", "Target=Directory", "Pattern=B", "AddPath=b",
            }, Sjis);

            var settings = new IniService().Load();

            Assert.Equal("icad", settings.ProcessName);
            Assert.Equal("C:\\cad.exe", settings.ExePath);
            // AppendMode "x" does not parse, so it stays 0.
            Assert.Equal(0, settings.AppendMode);
            Assert.Equal(new[] { "FileName|A|a", "Directory|B|b" },
                settings.Rules.Select(r => r.Target + "|" + r.Pattern + "|" + r.AddPath));
        }

        [Fact]
        public void MissingIniThrows()
        {
            // Deleting the ini file leaves Load nothing to read.
            File.Delete(IniPath);

            Assert.Throws<FileNotFoundException>(() => new IniService().Load());
        }

        [Fact]
        public void ReplaceModeWritesOnlyCaseInsensitiveFileNameAndDirectoryMatches()
        {
            WriteSeihin("old");
            var rules = new List<SeihinRule>
            {
                Rule("FileName", "PART", "byName"), Rule("Directory", "MODELS", "byDir"),
                Rule("FileName", "models", "notInName"), Rule("Other", "part", "unknownTarget"),
            };

            // "PART" matches Part1 and "MODELS" matches the Models folder regardless of case.
            // "models" is not in the file name, and Target "Other" matches nothing. The old line
            // is dropped because this is mode 0.
            Assert.True(new SeihinUpdater().Update("/data/Models/Part1.icd", rules, 0));
            Assert.Equal(new[] { "byName", "byDir" }, ReadSeihin());
        }

        [Fact]
        public void TopModeMovesMatchesToTheTopAndCapsTheListAt128Lines()
        {
            // The list has 128 lines: x, フォルダＡ, then line0 to line125.
            WriteSeihin(new[] { "x", "フォルダＡ" }.Concat(Enumerable.Range(0, 126).Select(i => "line" + i)).ToArray());
            var rules = new List<SeihinRule> { Rule("FileName", "part", "フォルダＡ"), Rule("FileName", "part", "B") };

            // Matches are put on top in rule order, so B ends up above フォルダＡ, and the old フォルダＡ is
            // removed, not repeated. That makes 129 lines, and the cap of 128 drops line125.
            Assert.True(new SeihinUpdater().Update("/data/part.icd", rules, 1));
            string[] lines = ReadSeihin();
            Assert.Equal(128, lines.Length);
            Assert.Equal(new[] { "B", "フォルダＡ", "x", "line0" }, lines.Take(4));
            Assert.Equal("line124", lines.Last());
        }

        [Fact]
        public void NoMatchAndAnUnchangedListLeaveTheFileAlone()
        {
            WriteSeihin("a", "", "b");
            var updater = new SeihinUpdater();

            // No rule matches "part.icd", so nothing is written.
            Assert.False(updater.Update("/data/part.icd", new List<SeihinRule> { Rule("FileName", "zzz", "c") }, 1));
            // "a" is already on top, so the list is unchanged and the blank line survives.
            Assert.False(updater.Update("/data/part.icd", new List<SeihinRule> { Rule("FileName", "part", "a") }, 1));
            Assert.Equal(new[] { "a", "", "b" }, ReadSeihin());
        }
    }
}
