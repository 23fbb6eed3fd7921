/*
 * Rewrites 3Dseihin.txt, the folder list under USER\ETC of the directory from sxnet.SxSys.getDir,
 * according to the ini rules for the file being opened. Update runs a fixed sequence: match rules
 * against the file name or folder, read the existing list, merge by append mode, cap at 128 lines,
 * compare, and write only when the list changed. It returns true only after a write. It turns
 * every other outcome, including any exception, into false with a log entry, so the caller cannot
 * tell failure from no change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IcadFileLauncher.Models
{
    public class SeihinUpdater
    {
        private static readonly Encoding Sjis = Encoding.GetEncoding("shift_jis");
        private readonly Logger _logger;
        private const int MaxLines = 128;

        public SeihinUpdater()
        {
            _logger = new Logger();
        }
        /// <summary>
        /// 3Dseihin.txtを編集する。反映はしない。
        /// </summary>
        /// <param name="icadFilePath"></param>
        /// <param name="rules"></param>
        /// <param name="appendMode"></param>
        /// <returns></returns>
        public bool Update(
            string icadFilePath,
            List<SeihinRule> rules,
            int appendMode)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(icadFilePath))
                    return false;

                if (rules == null || rules.Count == 0)
                    return false;

                string seihinPath = Path.Combine( sxnet.SxSys.getDir(),"USER", "ETC", "3Dseihin.txt");
                string fileName = Path.GetFileName(icadFilePath);
                string directory = Path.GetDirectoryName(icadFilePath);

                _logger.Write("===== SeihinUpdater Start =====");
                _logger.Write("FileName : " + fileName);
                _logger.Write("Directory: " + directory);

                // ① 条件評価
                var matchedFolders =
                    EvaluateRules(fileName, directory, rules);

                if (matchedFolders.Count == 0)
                {
                    _logger.Write("No rule matched.");
                    return false;
                }

                // ② 既存読込
                var existing =
                    ReadSeihinFile(seihinPath);

                // ③ 最終配列作成
                var finalList =
                    BuildFinalFolderList(
                        existing,
                        matchedFolders,
                        appendMode);

                // ④ 128行制限
                finalList =
                    LimitLineCount(finalList);

                // ⑤ 差分判定
                if (!IsDifferent(existing, finalList))
                {
                    _logger.Write("3Dseihin.txt unchanged.");
                    return false;
                }

                // ⑥ 書込
                WriteSeihinFile(seihinPath, finalList);

                _logger.Write("3Dseihin.txt updated.");

                // True tells IcadLauncher to run the refresh command.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Write(
                    "SeihinUpdater ERROR: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// iniの条件内容を反映する。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="directory"></param>
        /// <param name="rules"></param>
        /// <returns></returns>
        private List<string> EvaluateRules(
            string fileName,
            string directory,
            List<SeihinRule> rules)
        {
            // Rules are applied in ini order. The first rule that yields a given AddPath wins, and
            // later duplicates, compared without regard to case, are skipped, so result keeps
            // first-match order.
            var result = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var rule in rules)
            {
                if (string.IsNullOrWhiteSpace(rule.Pattern))
                    continue;

                string targetText =
                    GetTargetText(
                        rule.Target,
                        fileName,
                        directory);

                // An unknown Target gives null, and a bare file name gives an empty Directory, and
                // either case skips the rule.
                if (string.IsNullOrEmpty(targetText))
                    continue;

                if (!IsMatch(targetText, rule.Pattern))
                    continue;

                // duplicate check
                if (!seen.Add(rule.AddPath))
                {
                    continue;
                }
                result.Add(rule.AddPath);

                _logger.Write(
                    "Rule matched → " + rule.AddPath);
            }

            return result;
        }

        private string GetTargetText(
            string target,
            string fileName,
            string directory)
        {
            // Target is trimmed but compared case-sensitively, so only FileName and Directory
            // select a text.
            switch ((target ?? "").Trim())
            {
                case "FileName":
                    return fileName;

                case "Directory":
                    return directory;

                default:
                    return null;
            }
        }

        private bool IsMatch(
            string text,
            string pattern)
        {
            // This is a plain substring test that ignores case, not a wildcard or regex, so the
            // pattern ABC matches x_abc_1.icd.
            return text.IndexOf(
                pattern,
                StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// 3Dseihin.txtを読み込む
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<string> ReadSeihinFile(string path)
        {
            if (!File.Exists(path))
                return new List<string>();

            // Blank lines are dropped on read, so they also disappear after a rewrite. A missing
            // file reads as empty, so any match then creates the file.
            return File.ReadAllLines(path, Sjis)
                       .Where(x =>
                           !string.IsNullOrWhiteSpace(x))
                       .ToList();
        }

        /// <summary>
        /// 3Dseihin.txtの内容（既存＋加えたい内容）を作成する。
        /// </summary>
        /// <param name="existing"></param>
        /// <param name="addFolders"></param>
        /// <param name="appendMode"></param>
        /// <returns></returns>
        private List<string> BuildFinalFolderList(
            List<string> existing,
            List<string> addFolders,
            int appendMode)
        {
            var result = new List<string>(existing);

            //0:replace
            if (appendMode == 0)
            {
                // Mode 0 discards the existing list and keeps only the matched folders.
                return new List<string>(addFolders);
            }

            //1:top
            foreach (var folder in addFolders)
            {
                // Any other mode moves each folder to the top. Existing equal entries, trimmed and
                // compared without regard to case, are removed, and then the folder is inserted at
                // index 0, so the last match ends up first. For example, existing A,B,C with
                // matches C,D gives C,A,B and then D,C,A,B.
                result.RemoveAll(x =>
                    string.Equals(
                        x.Trim(),
                        folder.Trim(),
                        StringComparison.OrdinalIgnoreCase));

                result.Insert(0, folder);

                _logger.Write(
                    "Top Insert: " + folder);
            }



            return result;
        }

        private bool IsDifferent(
            List<string> oldList,
            List<string> newList)
        {
            // SequenceEqual is ordinal and case-sensitive, so a change in letter case alone counts
            // as different and triggers a write.
            return !oldList.SequenceEqual(newList);
        }

        private void WriteSeihinFile(
            string path,
            List<string> folders)
        {
            // The file is written in Shift_JIS to match the read encoding, and WriteAllLines
            // replaces the whole file.
            File.WriteAllLines(
                path,
                folders,
                Sjis);
        }

        private List<string> LimitLineCount(
            List<string> folders)
        {
            if (folders.Count <= MaxLines)
                return folders;

            _logger.Write(
                $"3Dseihin.txt line limit exceeded. " +
                $"Trim to {MaxLines} lines.");

            // This keeps the first 128 entries, so in top mode the entries pushed to the end are
            // the ones dropped.
            return folders
                .Take(MaxLines)
                .ToList();
        }
    }
}
