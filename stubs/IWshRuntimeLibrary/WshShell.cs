// Replacement for IWshRuntimeLibrary, Windows' shortcut COM object, which Mono does not have. It
// keeps only what IcadFileLauncher calls and reads a shortcut's target from the .lnk file itself,
// in the Shell Link binary format.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        /// <summary>
        /// Like the COM object, a path with no file behind it gives an empty TargetPath.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(File.Exists(pathLink) ? ReadTarget(File.ReadAllBytes(pathLink)) : "");
        }

        private static string ReadTarget(byte[] lnk)
        {
            // The header is 76 bytes, with LinkFlags at offset 20.
            int flags = BitConverter.ToInt32(lnk, 20);
            int pos = 76;

            // HasLinkTargetIDList: the ID list's size is the 16-bit value that starts it.
            if ((flags & 0x1) != 0)
                pos += 2 + BitConverter.ToUInt16(lnk, pos);

            // HasLinkInfo
            if ((flags & 0x2) == 0)
                return "";

            // LinkInfo: local base path plus common path suffix, from the Unicode offsets when its
            // header is 0x24 bytes or more, else from the ANSI ones.
            if (BitConverter.ToInt32(lnk, pos + 4) >= 0x24)
                return ReadString(lnk, pos + BitConverter.ToInt32(lnk, pos + 28), Encoding.Unicode)
                     + ReadString(lnk, pos + BitConverter.ToInt32(lnk, pos + 32), Encoding.Unicode);

            Encoding sjis = Encoding.GetEncoding("shift_jis");
            return ReadString(lnk, pos + BitConverter.ToInt32(lnk, pos + 16), sjis)
                 + ReadString(lnk, pos + BitConverter.ToInt32(lnk, pos + 24), sjis);
        }

        /// <summary>
        /// Reads a NUL-terminated string: one zero byte ends ANSI, a zero 16-bit unit ends Unicode.
        /// </summary>
        private static string ReadString(byte[] data, int start, Encoding encoding)
        {
            int unit = encoding == Encoding.Unicode ? 2 : 1;
            int end = start;
            while (data[end] != 0 || (unit == 2 && data[end + 1] != 0))
                end += unit;
            return encoding.GetString(data, start, end - start);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string targetPath)
            {
                TargetPath = targetPath;
            }

            public string TargetPath { get; }
        }
    }
}
