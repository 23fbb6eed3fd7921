// Stand-in for sxnet, the CAD program's .NET API. The CAD program is not on these machines and is
// not rebuilt: this keeps only the members IcadFileLauncher calls, with their state in memory, so
// that the launcher's code runs. The CAD folder is named by the environment variable SXNET_DIR.
using System;
using System.Collections.Generic;
using System.IO;

namespace sxnet
{
    public static class SxSys
    {
        public static void init(int version) { }

        /// <summary>
        /// Writes the command as one line on standard output; ";NEW" makes a window.
        /// </summary>
        public static void command(string command, bool wait)
        {
            Console.WriteLine(command);
            if (command.StartsWith(";NEW"))
                SxWindow.Active = new SxWindow();
        }

        public static string getDir()
        {
            return Environment.GetEnvironmentVariable("SXNET_DIR");
        }
    }

    public class SxWindow
    {
        internal static SxWindow Active;

        public static SxWindow getActive()
        {
            return Active;
        }

        public void setDim(bool dim) { }

        public void delete()
        {
            if (Active == this)
                Active = null;
        }
    }

    public class SxFileModel
    {
        private readonly string _path;

        public SxFileModel(string path)
        {
            _path = path;
        }

        public string getDir()
        {
            return Path.GetDirectoryName(_path);
        }

        public string getFileNameNoExt()
        {
            return Path.GetFileNameWithoutExtension(_path);
        }

        public SxModel open(bool readOnly)
        {
            var model = new SxModel();
            SxModel.Open[Path.Combine(getDir(), getFileNameNoExt())] = model;
            return model;
        }
    }

    public class SxModel
    {
        internal static readonly Dictionary<string, SxModel> Open =
            new Dictionary<string, SxModel>(StringComparer.OrdinalIgnoreCase);

        public static SxModel getModel(string dir, string nameNoExt)
        {
            Open.TryGetValue(Path.Combine(dir, nameNoExt), out SxModel model);
            return model;
        }

        public void setActive() { }
    }
}
