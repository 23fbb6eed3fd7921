/*
 * Entry point of the launcher. It opens the file given as the first argument, resolving a .lnk
 * shortcut to its target, or else shows an open dialog limited to .icd and .lnk files. In both
 * cases the resolved path goes to IcadLauncher.Open with read_only set to true.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Windows.Forms;

namespace IcadFileLauncher
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms dialogs and the WSH COM object need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            IcadLauncher launcher = new IcadLauncher();

            bool read_only = true;
            
            var version = Application.ProductVersion;
            string arg;
            // ファイル起動（エクスプローラー／ショートカットから）
            if (args.Length > 0)
            {
                // Only the first argument is used and its extension is not checked here, because
                // Open rejects anything that is not .icd.
                arg = ResolveShortcut(args[0]);
                launcher.Open(arg, read_only);
                return;
            }

            //払い出しのOpenFileDialogが不便なのでオリジナルのを作った。
            //.lnkファイルでも開けるようにしている。
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "iCAD File (*.icd;*.lnk)|*.icd;*.lnk";
                dialog.Title = (read_only?"iCAD ファイルを開く（読取専用）":"iCAD ファイルを開く")+$"（iCAD File Launcher {version}）";

                // This checks the shortcut target before the dialog closes, and setting Cancel
                // keeps the dialog open so the user can pick again.
                dialog.FileOk += (s, e) =>
                {
                    string realPath = ResolveShortcut(dialog.FileName);
                    string ext = Path.GetExtension(realPath).ToLower();

                    if (ext != ".icd")
                    {
                        MessageBox.Show("リンク先が iCAD ファイルではありません。");
                        e.Cancel = true;
                    }
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    arg = ResolveShortcut(dialog.FileName);
                    launcher.Open(arg, read_only);
                }
            }
        }

        /// <summary>
        /// ショートカット（.lnk）の場合は
        /// リンク先ファイルのパスを返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static string ResolveShortcut(string path)
        {
            if (Path.GetExtension(path).ToLower() != ".lnk")
                return path;

            // CreateShortcut loads the existing .lnk for reading, and its TargetPath is returned
            // without checking that the target exists.
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(path);

            return shortcut.TargetPath;
        }
    }
}
