/*
 * Holds the values read from the ini file, and Rules starts as an empty list, so a file without
 * Rule sections yields zero rules rather than null.
 */
using System.Collections.Generic;

namespace IcadFileLauncher.Models
{
    public class IcadSettings
    {
        public string ProcessName { get; set; }
        public string ExePath { get; set; }
        public string SeihinFolder { get; set; }

        public int AppendMode { get; set; }
        public List<SeihinRule> Rules { get; set; }

        public IcadSettings()
        {
            Rules = new List<SeihinRule>();
        }
    }

}
