/*
 * Holds one Rule section from the ini file, as filled in by IniService.
 */
namespace IcadFileLauncher
{
    public class SeihinRule
    {
        public string Target { get; set; }
        public string Pattern { get; set; }
        public string AddPath { get; set; }
        public string Destination { get; set; }
    }
}
