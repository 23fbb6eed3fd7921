/*
 * Appends timestamped lines to launcher.log beside the executable and keeps only the newest 1000.
 * Each Write reads the whole file, adds the line, trims from the front and rewrites the file.
 * Every exception is swallowed, so logging never interrupts the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IcadFileLauncher.Models
{
    public class Logger
    {
        private readonly string _logPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher.log");

        private const int MaxLogLines = 1000;

        public void Write(string message)
        {
            try
            {
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}";

                // 現在の内容を読み込み
                var lines = new List<string>();

                if (File.Exists(_logPath))
                {
                    lines = File.ReadAllLines(_logPath).ToList();
                }

                // 新しい行を追加
                lines.Add(line);

                // 上限を超えていたら、古い行を削除
                if (lines.Count > MaxLogLines)
                {
                    // With 1001 lines, Skip(1) drops the oldest line and keeps exactly 1000.
                    lines = lines.Skip(lines.Count - MaxLogLines).ToList();
                }

                // 書き直し（上書き）
                File.WriteAllLines(_logPath, lines);
            }
            catch
            {
                //ロガー自体で例外落としたら終わりなので握る
            }
        }
    }

}
