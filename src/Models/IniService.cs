/*
 * Reads IcadFileLauncher.ini from the application folder as Shift_JIS and builds IcadSettings line
 * by line. Each trimmed line is skipped, treated as a section header or treated as a key.
 * ProcessName, ExePath and AppendMode are accepted in any section. Target, Pattern and AddPath
 * fill only the rule of the latest section whose name starts with Rule, and each such section adds
 * a new SeihinRule. Unknown keys are ignored, and a repeated key overwrites the earlier value.
 */
using System;
using System.IO;
using System.Text;

namespace IcadFileLauncher.Models
{
    public class IniService
    {
        private readonly string _iniPath;
        private readonly Logger _logger;
        public IniService()
        {
            _iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IcadFileLauncher.ini");
            _logger = new Logger();
        }
        public IcadSettings Load()
        {
            _logger.Write("==== IniService.Load START ====");
            _logger.Write("IniPath: " + _iniPath);

            var settings = new IcadSettings();

            // A missing file is logged and thrown, not replaced by defaults.
            if (!File.Exists(_iniPath))
            {
                _logger.Write("ERROR: iniファイルが存在しません。");
                throw new FileNotFoundException("iniファイルがありません", _iniPath);
            }

            // Shift_JIS decoding keeps Japanese paths and patterns intact only if the file is
            // saved in that encoding.
            var lines = File.ReadAllLines(_iniPath, Encoding.GetEncoding("shift_jis"));

            _logger.Write("LineCount: " + lines.Length);

            SeihinRule currentRule = null;
            bool isRuleSection = false;

            foreach (var raw in lines)
            {
                var line = raw.Trim();

              

                if (string.IsNullOrEmpty(line) || line.StartsWith(";"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // This strips the brackets, so [Rule2] gives Rule2. Any name starting with
                    // Rule, including Rules or RuleA, opens a new rule.
                    var section = line.Substring(1, line.Length - 2);
                    _logger.Write("Section: [" + section + "]");

                    if (section.StartsWith("Rule"))
                    {
                        currentRule = new SeihinRule();
                        settings.Rules.Add(currentRule);
                        isRuleSection = true;

                        _logger.Write("New Rule section created.");
                    }
                    else
                    {
                        // Any other section ends rule mode, so Target, Pattern and AddPath lines
                        // are dropped until the next Rule section.
                        isRuleSection = false;
                    }

                    continue;
                }

                // Key matching is case-sensitive and allows no space before the equals sign, so
                // "ProcessName = x" is ignored.
                if (line.StartsWith("ProcessName="))
                {
                    settings.ProcessName = line.Replace("ProcessName=", "").Trim();
                    _logger.Write("ProcessName: " + settings.ProcessName);
                    continue;
                }

                if (line.StartsWith("ExePath="))
                {
                    settings.ExePath = line.Replace("ExePath=", "").Trim();
                    _logger.Write("ExePath: " + settings.ExePath);
                    continue;
                }

                //========================================
                // AppendMode
                //========================================
                if (line.StartsWith("AppendMode="))
                {
                    string value = line.Replace("AppendMode=", "").Trim();

                    // If AppendMode is missing or cannot be parsed, the value stays 0, which
                    // SeihinUpdater treats as replace mode.
                    if (int.TryParse(value, out int val))
                    {
                        settings.AppendMode = val;
                        _logger.Write("AppendMode: " + val);
                    }
                    else
                    {
                        _logger.Write("WARNING: AppendMode parse failed. value=" + value);
                    }

                    continue;
                }

                // currentRule is always set when isRuleSection is true, and rule keys found
                // outside a Rule section fall through unused.
                if (isRuleSection && currentRule != null)
                {
                    if (line.StartsWith("Target="))
                    {
                        currentRule.Target = line.Replace("Target=", "").Trim();
                        _logger.Write("Rule.Target: " + currentRule.Target);
                        continue;
                    }

                    if (line.StartsWith("Pattern="))
                    {
                        currentRule.Pattern = line.Replace("Pattern=", "").Trim();
                        _logger.Write("Rule.Pattern: " + currentRule.Pattern);
                        continue;
                    }

                    if (line.StartsWith("AddPath="))
                    {
                        currentRule.AddPath = line.Replace("AddPath=", "").Trim();
                        _logger.Write("Rule.AddPath: " + currentRule.AddPath);
                        continue;
                    }

                }


            }

            _logger.Write("Total Rules Loaded: " + settings.Rules.Count);
            _logger.Write("==== IniService.Load END ====");

            return settings;
        }
    }
}
